/*
 * Keeps the engine's audio placements in step with a VSM sequence. Each placement is put on the
 * bus whose number is its track's index in the sequence, and a request is sent to VEAudioEngine.
 * Every request id is recorded before its engine call and cleared by NotifyReceivedResult or on an
 * immediate error, so IsFinishedRequest reports when no requests are outstanding. Placements are
 * tracked in a second map by UserKey, and lookups use the part or frozen track converted to
 * IntPtr. The two maps have separate locks and are never held together.
 */
using System.Collections.Generic;
using Ralleria.VOCALOID.VAE;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Manages audio placements for VAE (Vocaloid Audio Engine).
    /// </summary>
    public class AudioPlacementManager
    {
        /// <summary>
        /// Gets a value indicating whether all audio placement requests have been finished.
        /// </summary>
        public bool IsFinishedRequest
        {
            get
            {
                // True once every recorded request id has been cleared, either by
                // NotifyReceivedResult or by an immediate engine error.
                lock (requestLock)
                {
                    return requestedDictionary.Count == 0;
                }
            }
        }

        /// <summary>
        /// Placements sent to the engine, keyed by UserKey. AddOrReplace inserts an entry only
        /// after the engine call succeeds, and Remove or a failed addition result drops it.
        /// </summary>
        private readonly Dictionary<System.IntPtr, VEAudioPlacement> placementDictionary = new Dictionary<System.IntPtr, VEAudioPlacement>();
        private readonly object placementLock = new object();

        /// <summary>
        /// Request ids still waiting for a result from NotifyReceivedResult, each mapped to the
        /// placement it concerns.
        /// </summary>
        private readonly Dictionary<int, VEAudioPlacement> requestedDictionary = new Dictionary<int, VEAudioPlacement>();
        private readonly object requestLock = new object();

        /// <summary>
        /// Removes all audio placements.
        /// </summary>
        public void RemoveAll()
        {
            // Entries are copied and the map is cleared under the lock, then each is removed
            // outside it. Remove changes placementDictionary, which would break a foreach running
            // over that same map.
            var copiedDictionary = new Dictionary<System.IntPtr, VEAudioPlacement>();
            lock (placementLock)
            {
                foreach (var item in placementDictionary)    // UserKey, Placement
                {
                    copiedDictionary[item.Key] = item.Value;
                }

                placementDictionary.Clear();
            }

            foreach (var item in copiedDictionary)
            {
                Remove(item.Value);
            }
        }

        /// <summary>
        /// Sets up all audio placements from the given VSM sequence.
        /// </summary>
        public void SetupAll(VSM.WIVSMSequence vsmSequence)
        {
            // Clears everything first, so a null sequence leaves no placements at all.
            RemoveAll();

            if (vsmSequence == null)
            {
                return;
            }

            foreach (var track in vsmSequence.Tracks)
            {
                if (track.Type != VSM.VSMTrackType.Audio)
                {
                    // Non-audio tracks are wrapped as MIDI tracks. A frozen one gets a single
                    // placement for the whole track in place of one per part.
                    var midiTrack = new VSM.WIVSMMidiTrack(track);
                    if (midiTrack.IsFrozen)
                    {
                        AddOrReplacePlacementFrozenTrack(vsmSequence, midiTrack);
                        continue;
                    }
                }

                // Audio tracks and unfrozen MIDI tracks get one file-backed placement per part.
                foreach (var part in track.Parts)
                {
                    AddOrReplacePlacement(vsmSequence, part, PlacementStorageType.File, null);
                }
            }
        }

        /// <summary>
        /// Adds or replaces an audio placement for a specific VSM part.
        /// </summary>
        public bool AddOrReplacePlacement(VSM.WIVSMSequence vsmSequence, VSM.WIVSMPart part, PlacementStorageType storageType, VEAudioBufferList audioBufferList = null)
        {
            if (vsmSequence == null || part == null)
            {
                return false;
            }

            // A null result means the part has no parent track or the track is not in the
            // sequence.
            var busNo = GetBusNoFromPart(vsmSequence, part);
            if (busNo == null)
            {
                return false;
            }

            // The time range is built first and passed to the placement builder, so both use the
            // same storage type and buffers.
            var timeRange = AudioPlacementBuilder.CreateTimeRange(vsmSequence, part, storageType, audioBufferList);
            var placement = AudioPlacementBuilder.CreateAudioPlacement(vsmSequence, part, storageType, audioBufferList, timeRange);
            if (placement == null)
            {
                return false;
            }

            return AddOrReplace(busNo.GetValueOrDefault(), placement);
        }


        private bool AddOrReplace(uint busNo, VEAudioPlacement placement)
        {
            // The id is recorded before the engine call so the pending entry already exists when
            // the engine gets that id. If the call fails at once, the entry is withdrawn and
            // nothing is tracked.
            var requestId = VEAudioEngine.GenerateRequestId();
            lock (requestLock)
            {
                requestedDictionary[requestId] = placement;
            }

            var error = VEAudioEngine.AddOrReplaceAudioPlacement(busNo, placement, requestId);
            if (error != VEAudioEngineError.Success)
            {
                lock (requestLock)
                {
                    requestedDictionary.Remove(requestId);
                }

                return false;
            }

            lock (placementLock)
            {
                // A placement that already has this UserKey is overwritten, which matches the
                // engine's replace behaviour.
                placementDictionary[placement.UserKey] = placement;
            }

            return true;
        }

        /// <summary>
        /// Removes an audio placement from a specific VSM part.
        /// </summary>
        public bool RemovePlacement(VSM.WIVSMPart part)
        {
            if (part == null)
            {
                return false;
            }

            // Finds the tracked placement stored under this part's IntPtr key. An untracked part
            // returns false without an engine call.
            var placement = GetFirstPlacement(part);
            if (placement == null)
            {
                return false;
            }

            return Remove(placement);
        }


        private bool Remove(VEAudioPlacement placement)
        {
            // A removal is also recorded as a pending request, and NotifyReceivedResult clears it.
            var requestId = VEAudioEngine.GenerateRequestId();
            lock (requestLock)
            {
                requestedDictionary[requestId] = placement;
            }

            var key = placement.UserKey;
            if (key == System.IntPtr.Zero)
            {
                return false;
            }

            // The bus is taken from the placement itself, not recomputed from the current track
            // order.
            var error = VEAudioEngine.RemoveAudioPlacement(placement.BusNo, key, requestId);
            if (error != VEAudioEngineError.Success)
            {
                lock (requestLock)
                {
                    requestedDictionary.Remove(requestId);
                }

                return false;
            }

            lock (placementLock)
            {
                // Dropped as soon as the engine accepts the request. A later failed removal result
                // does not restore it.
                placementDictionary.Remove(key);
            }

            return true;
        }

        /// <summary>
        /// Gets the first placement associated with a VSM part.
        /// </summary>
        public VEAudioPlacement GetFirstPlacement(VSM.WIVSMPart part)
        {
            if (part == null)
            {
                return null;
            }

            // The explicit conversion of the part to IntPtr is the lookup key. A conversion giving
            // zero is treated as not found.
            var key = (System.IntPtr)part;
            if (key == System.IntPtr.Zero)
            {
                return null;
            }

            lock (placementLock)
            {
                if (!placementDictionary.ContainsKey(key))
                {
                    return null;
                }

                return placementDictionary[key];
            }
        }


        private VEAudioPlacement GetFirstPlacement(VSM.WIVSMMidiTrack track)    // for Frozen Track
        {
            if (track == null)
            {
                return null;
            }

            // The cast to WIVSMTrack first picks the track's IntPtr conversion, so frozen-track
            // placements are keyed by the track, not by a part.
            var key = (System.IntPtr)(VSM.WIVSMTrack)track;
            if (key == System.IntPtr.Zero)
            {
                return null;
            }

            lock (placementLock)
            {
                if (!placementDictionary.ContainsKey(key))
                {
                    return null;
                }

                return placementDictionary[key];
            }
        }

        /// <summary>
        /// Gets the bus number from the track of a VSM part for VAE (Vocaloid Audio Engine).
        /// </summary>
        public static uint? GetBusNoFromPart(VSM.WIVSMSequence vsmSequence, VSM.WIVSMPart part)
        {
            var track = part?.Parent;
            if (track == null)
            {
                return null;
            }

            return GetBusNoFromTrack(vsmSequence, track);
        }

        private static uint? GetBusNoFromTrack(VSM.WIVSMSequence vsmSequence, VSM.WIVSMTrack track)
        {
            if (track == null)
            {
                return null;
            }

            try
            {
                var trackIndex = vsmSequence.IndexOf(track);
                if (trackIndex == null)
                {
                    return null;
                }

                // The zero-based track index becomes the bus number: the third track, index 2,
                // uses bus 2.
                return (uint)trackIndex.GetValueOrDefault();
            }
            catch
            {
                // Any exception gives null, including a null vsmSequence, which the public
                // GetBusNoFromPart does not check.
                return null;
            }
        }

        public void NotifyReceivedResult(ReceivedResult receivedResult)
        {
            var requestId = receivedResult.RequestId;
            VEAudioPlacement placement;
            lock (requestLock)
            {
                // Unknown ids and repeated results for an id already handled are ignored.
                if (!requestedDictionary.ContainsKey(requestId))
                {
                    return;
                }

                placement = requestedDictionary[requestId];
                requestedDictionary.Remove(requestId);
            }

            // A nonzero Error means the engine rejected the request. Only a failed addition needs
            // undoing, by dropping its placement from the tracked map.
            if (receivedResult.Error != 0)
            {
                lock (placementLock)
                {
                    // For a failed removal, Remove has already dropped the key, so there is
                    // nothing left to change.
                    if (receivedResult.Type != RequestType.AdditionOrReplacement)
                    {
                        return;
                    }

                    placementDictionary.Remove(placement.UserKey);
                }
            }
        }

        /// <summary>
        /// Removes all audio placements for a VSM MIDI track.
        /// </summary>
        public bool RemoveAllAudioPlacement(VSM.WIVSMMidiTrack track)
        {
            if (track == null)
            {
                return false;
            }

            // Failures on single parts are ignored, and the method returns true for any non-null
            // track.
            foreach (var part in track.Parts)
            {
                RemovePlacement(part);
            }

            return true;
        }


        /// <summary>
        /// Adds or replaces an audio placement for a frozen track.
        /// </summary>
        public bool AddOrReplacePlacementFrozenTrack(VSM.WIVSMSequence vsmSequence, VSM.WIVSMMidiTrack track)
        {
            // The method needs a frozen track whose first part is a MIDI part. An empty part list
            // fails before Parts[0] is read.
            if (vsmSequence == null ||
                track == null ||
                track.IsFrozen == false ||
                track.Parts.Count == 0 ||
                !(track.Parts[0] is VSM.WIVSMMidiPart))
            {
                return false;
            }

            // The bus comes from the track itself because the placement covers the whole track.
            var busNo = GetBusNoFromTrack(vsmSequence, track);
            if (busNo == null)
            {
                return false;
            }

            var timeRange = AudioPlacementBuilder.CreateTimeRangeFrozenTrack(vsmSequence, track);
            var placement = AudioPlacementBuilder.CreateAudioPlacementFrozenTrack(vsmSequence, track, timeRange);
            if (placement == null)
            {
                return false;
            }

            return AddOrReplace(busNo.GetValueOrDefault(), placement);
        }

        /// <summary>
        /// Removes an audio placement for a frozen track.
        /// </summary>
        public bool RemovePlacementFrozenTrack(VSM.WIVSMMidiTrack track)
        {
            if (track == null)
            {
                return false;
            }

            var placement = GetFirstPlacement(track);
            if (placement == null)
            {
                return false;
            }

            return Remove(placement);
        }

        /// <summary>
        /// Updates audio placements when the tempo changes.
        /// </summary>
        public void TempoChangeAudioPlacement(VSM.WIVSMSequence vsmSequence)
        {
            if (vsmSequence == null)
            {
                return;
            }

            foreach (var track in vsmSequence.Tracks)
            {
                foreach (var part in track.Parts)
                {
                    var placement = GetFirstPlacement(part);
                    if (placement == null)
                    {
                        continue;
                    }

                    // Parts whose tracked placement still matches the part's time range are left
                    // alone. Only placements moved by the tempo change are rebuilt.
                    if (placement.EqualsTimeRange(part))
                    {
                        continue;
                    }

                    // The first failed removal ends the whole pass, so later tracks and parts are
                    // not updated.
                    if (!RemovePlacement(part))
                    {
                        return;
                    }

                    // A part with no file path loses its placement and stays without one.
                    if (!string.IsNullOrEmpty(part.PartFilePath))    // If not, it will not be re-added.
                    {
                        AddOrReplacePlacement(vsmSequence, part, PlacementStorageType.File, null);
                    }
                }
            }
        }

        /// <summary>
        /// Represents a placement request.
        /// </summary>
        private class Request
        {
            public RequestType Type { get; set; }
            public VEAudioPlacement Placement { get; set; }

            public Request(RequestType type, VEAudioPlacement placement)
            {
                Type = type;
                Placement = placement;
            }
        }

        /// <summary>
        /// Represents the type of a placement request.
        /// </summary>
        public enum RequestType : short
        {
            AdditionOrReplacement = 0x00,
            Removal = 0x01,
        }

        /// <summary>
        /// Represents a result received from a placement request.
        /// </summary>
        public struct ReceivedResult
        {
            public RequestType Type { get; set; }
            public int RequestId { get; set; }
            public short Error { get; set; }
        }
    }
}
