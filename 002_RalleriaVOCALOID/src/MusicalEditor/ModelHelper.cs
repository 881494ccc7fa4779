/*
 * Holds per-editor caches and lookups built from MIDI parts. RenderedWaveCacheManager and
 * ScoreCache each keep at most one loaded file, keyed by the part and the path it came from. Each
 * reloads the file when that path changes, drops the part's entry when the part reports no valid
 * render, and clears all other entries on a successful load. ScoreCache also disposes the scores
 * it drops, and it builds combined scores by tagging the rendering list as milliseconds and the
 * holding list as beats. AttackReleaseEffectManager builds attack and release icon lists from the
 * database for the voice banks of the selected notes' parts, rebuilding only when that set of
 * voice banks changes. It then serves icons by index or by title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RenderedWaveCacheManager
    {
        /// <summary>
        /// Maps a part to the wave path it was loaded from and the buffer read from that path.
        /// </summary>
        private readonly Dictionary<WIVSMMidiPart, Tuple<string, AugmentedAudioBuffer>> waveDictionary = new Dictionary<WIVSMMidiPart, Tuple<string, AugmentedAudioBuffer>>();

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public RenderedWaveCacheManager()
        {
        }

        /// <summary>
        /// Clear chache
        /// </summary>
        public void Clear()
        {
            this.waveDictionary.Clear();
        }

        /// <summary>
        /// Get the sample enumerator from the file path of rendered wav.
        /// </summary>
        public IVSMSampleEnumerator GetSampleEnumerator(WIVSMMidiPart part)
        {
            // With a parameter already typed as WIVSMMidiPart, this pattern fails only for null.
            if (part is not WIVSMMidiPart scopedPart)
            {
                return null;
            }

            // A part without a valid render loses its cached entry, so a later valid render is
            // read fresh from disk.
            if (!scopedPart.HasValidRenderedWave)
            {
                this.waveDictionary.Remove(scopedPart);
                return null;
            }

            string? filePath = scopedPart.WaveFilePath;
            if (filePath == null || string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            // if the part is in the dictionary and rendering is complete, read the wav

            if (this.waveDictionary.ContainsKey(scopedPart))
            {
                var cachData = this.waveDictionary[scopedPart];
                if (cachData is not null)
                {
                    var waveFilePath = cachData.Item1;
                    if (waveFilePath != null && filePath == waveFilePath)
                    {
                        return cachData.Item2;
                    }
                }
            }

            var audioBuffer = new AugmentedAudioBuffer();
            // A failed load returns null and leaves the existing cache as it was.
            if (audioBuffer.Load(filePath))
            {
                // Only the latest part's buffer is kept, so alternating between parts A and B
                // reloads the wave on every switch.
                this.waveDictionary.Clear();
                this.waveDictionary[scopedPart] = new Tuple<string, AugmentedAudioBuffer>(filePath, audioBuffer);
                return audioBuffer;
            }

            return null;
        }
    }

    public class ScoreCache
    {
        /// <summary>
        /// Entries own their VSMScoreFile and are disposed whenever they leave the dictionary.
        /// </summary>
        private readonly Dictionary<WIVSMMidiPart, Tuple<string, VSMScoreFile>> renderedScoreDictionary = new Dictionary<WIVSMMidiPart, Tuple<string, VSMScoreFile>>();

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public ScoreCache()
        {
        }

        /// <summary>
        /// Clear chache
        /// </summary>
        public void Clear()
        {
            this.ClearRenderedScore();
        }

        private void ClearRenderedScore()
        {
            foreach (var item in this.renderedScoreDictionary.Values)
            {
                // Each cached score is disposed before the dictionary is emptied.
                item?.Item2?.Dispose();
            }
            this.renderedScoreDictionary.Clear();
        }

        /// <summary>
        /// Get the score file from the file path of rendered score.
        /// </summary>
        public VSMScoreFile GetScoreFile(WIVSMMidiPart part)
        {
            if (part is not WIVSMMidiPart scopedPart)
            {
                return null;
            }

            // When the render is no longer valid, the part's score is disposed as well as removed.
            if (!scopedPart.HasValidRenderedScore)
            {
                if (this.renderedScoreDictionary.ContainsKey(scopedPart))
                {
                    this.renderedScoreDictionary[scopedPart]?.Item2?.Dispose();
                    this.renderedScoreDictionary.Remove(scopedPart);
                }
                return null;
            }

            string? filePath = scopedPart.ScoreFilePath;
            if (filePath == null || string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            if (this.renderedScoreDictionary.ContainsKey(scopedPart))
            {
                var cachData = this.renderedScoreDictionary[scopedPart];
                if (cachData is not null)
                {
                    var scoreFilePath = cachData.Item1;
                    if (scoreFilePath != null && filePath == scoreFilePath)
                    {
                        return cachData.Item2;
                    }
                }
            }

            var scoreFile = new VSMScoreFile(filePath);
            if (scoreFile is not null)
            {
                // Every cached score, including an older one for this same part, is disposed here,
                // so a score returned earlier stays usable only until the next load or Clear.
                this.ClearRenderedScore();
                this.renderedScoreDictionary[scopedPart] = new Tuple<string, VSMScoreFile>(filePath, scoreFile);
                return scoreFile;
            }

            return null;
        }

        /// <summary>
        /// Static and independent of the cache. It writes RawState on the part's own lists, marking
        /// rendering timing as milliseconds and holding timing as beats before they are combined.
        /// </summary>
        public static VSMCombinedScore GetCombinedRenderingScoreList(WIVSMMidiPart part)
        {
            var renderingScoreList = part.RenderingScoreList;
            // Returns null when there is nothing rendered; a null holding list is passed through
            // to the combined score as null.
            if (renderingScoreList is null || renderingScoreList.IsEmpty)
            {
                return null;
            }
            renderingScoreList.RawState = (int)TimelineType.MILLISECOND;

            var holdingScoreList = part.HoldingScoreList;
            if (holdingScoreList is not null)
            {
                holdingScoreList.RawState = (int)TimelineType.BEAT;
            }

            var score = new VSMCombinedScore(renderingScoreList, holdingScoreList);
            return score;
        }
    }

    public class AttackReleaseEffectManager
    {
        private readonly List<AttackReleaseEffectIcon> attackIcons = new List<AttackReleaseEffectIcon>();
        private readonly List<AttackReleaseEffectIcon> releaseIcons = new List<AttackReleaseEffectIcon>();
        /// <summary>
        /// Replaced only after both icon lists are rebuilt, so if a database query returns null,
        /// the next Update tries again.
        /// </summary>
        private HashSet<string> cachedVoiceBankIDs = new HashSet<string>();
        /// <summary>
        /// Searched in this order for each icon image; the first folder containing the file wins.
        /// </summary>
        private readonly string[] directories = {
            ResourceType.AttackReleaseIcon.SystemPrimaryPath(),
            ResourceType.AttackReleaseIcon.SystemV5Path(),
        };

        public AttackReleaseEffectManager()
        {}

        public void Update(List<WIVSMNote> notes)
        {
            var parts = new HashSet<WIVSMMidiPart>();
            foreach (var note in notes)
            {
                var part = note.Parent;
                if (part is not null)
                {
                    parts.Add(part);
                }
            }

            var voiceBankIDs = new HashSet<string>();
            foreach (var part in parts)
            {
                var voiceBankID = part?.VoiceBankID;
                if (!string.IsNullOrEmpty(voiceBankID))
                {
                    voiceBankIDs.Add(voiceBankID);
                }
            }

            // An unchanged set of voice banks keeps the current lists; because the cache starts
            // empty, a first call whose notes have no voice bank IDs returns here with both lists
            // empty.
            if (voiceBankIDs.SetEquals(this.cachedVoiceBankIDs))
            {
                return;
            }
            this.attackIcons.Clear();

            var attacks = App.DatabaseManager?.GetAvailableDvqmPropertyList(voiceBankIDs, true);
            if (attacks == null)
            {
                // On this exit the attack list is already cleared while the release list still
                // holds icons for the previous voice banks.
                return;
            }
            foreach (var attack in attacks)
            {
                var effect = new AttackReleaseEffectIcon(attack)
                {
                    Category = this.CategoryStrToCategoryEnum(attack.GetKeyword(AttackReleaseEffectIcon.CATEGORY) ?? string.Empty)
                };
                // Effects whose category keyword maps to none of the four categories are left out
                // of the list.
                if (effect.Category != AttackReleaseEffectCategory.NONE)
                {
                    foreach (var path in this.directories)
                    {
                        // When no folder holds the image, ImagePath is left as the icon set it.
                        var temp = path + "\\" + effect.ImageName;
                        if (File.Exists(temp))
                        {
                            effect.ImagePath = temp;
                            break;
                        }
                    }

                    // Level names are joined with single spaces, for example two names "Soft" and
                    // "Slow" give the title "Soft Slow", which also becomes the tooltip and the
                    // key GetIconByName searches.
                    for (ulong i = 0; i < attack.NumLevelNames; i++)
                    {
                        if (i != 0)
                        {
                            effect.Title += " ";
                        }
                        effect.Title += attack.GetLevelName(i);
                    }
                    effect.ToolTip = effect.Title;
                    this.attackIcons.Add(effect);
                }
            }

            this.releaseIcons.Clear();

            var releases = App.DatabaseManager?.GetAvailableDvqmPropertyList(voiceBankIDs, false);
            if (releases == null)
            {
                return;
            }
            foreach (var release in releases)
            {
                var effect = new AttackReleaseEffectIcon(release)
                {
                    Category = this.CategoryStrToCategoryEnum(release.GetKeyword(AttackReleaseEffectIcon.CATEGORY) ?? string.Empty)
                };
                // Release icons go through the same category filter, image search and title
                // building as attack icons.
                if (effect.Category != AttackReleaseEffectCategory.NONE)
                {
                    foreach (var path in this.directories)
                    {
                        var temp = path + "\\" + effect.ImageName;
                        if (File.Exists(temp))
                        {
                            effect.ImagePath = temp;
                            break;
                        }
                    }

                    for (ulong i = 0; i < release.NumLevelNames; i++)
                    {
                        if (i != 0)
                        {
                            effect.Title += " ";
                        }
                        effect.Title += release.GetLevelName(i);
                    }
                    effect.ToolTip = effect.Title;
                    this.releaseIcons.Add(effect);
                }
            }
            // Recorded last, so the lists and this set describe the same voice banks.
            this.cachedVoiceBankIDs = voiceBankIDs;
        }

        public int GetNumEffect(bool isAttack)
        {
            if (isAttack)
            {
                return this.attackIcons.Count;
            }
            return this.releaseIcons.Count;
        }

        /// <summary>
        /// An index outside the chosen list returns null rather than throwing.
        /// </summary>
        public AttackReleaseEffectIcon GetIconByIndex(bool isAttack, int index)
        {
            if (isAttack)
            {
                if (0 <= index && index < this.attackIcons.Count)
                {
                    return this.attackIcons[index];
                }
            }
            else
            {
                if (0 <= index && index < this.releaseIcons.Count)
                {
                    return this.releaseIcons[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Titles are compared ordinally and case-sensitively; if two icons share a title, the
        /// first in list order is returned.
        /// </summary>
        public AttackReleaseEffectIcon GetIconByName(bool isAttack, string name)
        {
            if (isAttack)
            {
                foreach (var attackIcon in this.attackIcons)
                {
                    if (attackIcon.Title is not null && string.Compare(attackIcon.Title, name, StringComparison.Ordinal) == 0)
                    {
                        return attackIcon;
                    }
                }
            }
            else
            {
                foreach (var releaseIcon in this.releaseIcons)
                {
                    if (string.Compare(releaseIcon.Title, name, StringComparison.Ordinal) == 0)
                    {
                        return releaseIcon;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matching is case-sensitive and checked in this order, so "pitch_dynamic" becomes Pitch
        /// and "Pitch" becomes NONE.
        /// </summary>
        private AttackReleaseEffectCategory CategoryStrToCategoryEnum(string category)
        {
            var result = AttackReleaseEffectCategory.NONE;
            if (category.Contains("pitch", StringComparison.InvariantCulture))
            {
                result = AttackReleaseEffectCategory.Pitch;
            }
            else if (category.Contains("dynamic", StringComparison.InvariantCulture))
            {
                result = AttackReleaseEffectCategory.Dynamic;
            }
            else if (category.Contains("tone", StringComparison.InvariantCulture))
            {
                result = AttackReleaseEffectCategory.Tone;
            }
            else if (category.Contains("ornamentation", StringComparison.InvariantCulture))
            {
                result = AttackReleaseEffectCategory.Ornamentation;
            }
            return result;
        }
    }
}
