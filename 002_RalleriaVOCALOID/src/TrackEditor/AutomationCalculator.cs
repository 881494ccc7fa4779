using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Works out the automated master volume, track volume and pan at a song position from the
    /// breakpoints of the sequence, and keeps each answer until its entry is cleared (the mixer
    /// clears all on every song position change, the headers clear one track when its points
    /// change).
    /// Between two breakpoints the value runs in a straight line, as the lanes draw it; before the
    /// first point it runs from the default value at tick 0; after the last point it holds.
    /// </summary>
    public class AutomationCalculator
    {
        private readonly Dictionary<WIVSMTrack, (VSMAbsTick Position, int Value)> volumes = new Dictionary<WIVSMTrack, (VSMAbsTick, int)>();
        private readonly Dictionary<WIVSMTrack, (VSMAbsTick Position, int Value)> panpots = new Dictionary<WIVSMTrack, (VSMAbsTick, int)>();
        private (VSMAbsTick Position, int Value)? masterVolume;

        /// <summary>
        /// マスターボリュームの値
        /// </summary>
        public int Volume(WIVSMSequence sequence, VSMAbsTick position)
        {
            if (sequence == null)
            {
                return WIVSMVolume.DefaultValue;
            }
            if (masterVolume is { } cached && cached.Position == position)
            {
                return cached.Value;
            }
            var points = new List<(long Tick, int Value)>();
            foreach (WIVSMMasterVolume volume in sequence.MasterVolumesEnumerator)
            {
                points.Add((volume.RelPosTick.Value, volume.Value));
            }
            int value = Calculate(points, position.Value, WIVSMVolume.DefaultValue);
            masterVolume = (position, value);
            return value;
        }

        /// <summary>
        /// トラックボリュームの値
        /// </summary>
        public int Volume(WIVSMTrack track, VSMAbsTick position)
        {
            if (track == null)
            {
                return WIVSMVolume.DefaultValue;
            }
            if (volumes.TryGetValue(track, out var cached) && cached.Position == position)
            {
                return cached.Value;
            }
            var points = new List<(long Tick, int Value)>();
            foreach (WIVSMTrackVolume volume in track.VolumesEnumerator)
            {
                points.Add((volume.RelPosTick.Value, volume.Value));
            }
            int value = Calculate(points, position.Value, track.GetDefaultVolumeValue());
            volumes[track] = (position, value);
            return value;
        }

        /// <summary>
        /// トラックパンポットの値
        /// </summary>
        public int Panpot(WIVSMTrack track, VSMAbsTick position)
        {
            if (track == null)
            {
                return WIVSMPanpot.DefaultValue;
            }
            if (panpots.TryGetValue(track, out var cached) && cached.Position == position)
            {
                return cached.Value;
            }
            var points = new List<(long Tick, int Value)>();
            foreach (WIVSMPanpot panpot in track.PanpotsEnumerator)
            {
                points.Add((panpot.RelPosTick.Value, panpot.Value));
            }
            int value = Calculate(points, position.Value, track.GetDefaultPanpotValue());
            panpots[track] = (position, value);
            return value;
        }

        public void ClearVolume(WIVSMSequence sequence)
        {
            masterVolume = null;
        }

        public void ClearVolume(WIVSMTrack track)
        {
            if (track != null)
            {
                volumes.Remove(track);
            }
        }

        public void ClearPanpot(WIVSMTrack track)
        {
            if (track != null)
            {
                panpots.Remove(track);
            }
        }

        public void Clear()
        {
            masterVolume = null;
            volumes.Clear();
            panpots.Clear();
        }

        /// <summary>
        /// Value of the line through the points at the tick. With no points the default holds
        /// everywhere; before the first point the line starts at the default on tick 0.
        /// </summary>
        public static int Calculate(List<(long Tick, int Value)> points, long tick, int defaultValue)
        {
            if (points == null || points.Count == 0 || tick < 0)
            {
                return defaultValue;
            }
            points.Sort((a, b) => a.Tick.CompareTo(b.Tick));

            (long Tick, int Value) previous = (0, defaultValue);
            foreach (var point in points)
            {
                if (tick < point.Tick)
                {
                    if (point.Tick == previous.Tick)
                    {
                        return point.Value;
                    }
                    double rate = (double)(tick - previous.Tick) / (point.Tick - previous.Tick);
                    return (int)Math.Round(previous.Value + (point.Value - previous.Value) * rate, MidpointRounding.AwayFromZero);
                }
                previous = point;
            }
            return previous.Value;
        }
    }
}
