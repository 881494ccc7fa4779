/*
 * Extension methods on WIVSMNote for drawing and editing notes. The first group reaches the note's
 * owning track through two Parent steps and asks that track for colors and brushes. If the note or
 * either parent is null, those methods return black. The second group edits the note: SetEffect
 * sets an attack or release effect and then rewrites the note's vibrato and HMM weight settings to
 * match. The lyric, phoneme, syllable and delete methods hand off to G2PAMultiLingualManager.
 */
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
	public static class WIVSMNoteExtension
	{
		#region From Track
		/// <summary>
		/// Every method in this region has the same shape: null-conditional access through Parent
		/// twice, delegate to the track, and fall back to black. Drawing code therefore always gets
		/// a usable value for a detached note.
		/// </summary>
		public static System.Windows.Media.Color GetSelectedFillColor(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetSelectedFillColor();
			}
			return System.Windows.Media.Colors.Black;
		}

		public static System.Windows.Media.Brush GetSelectedFillBrush(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetSelectedStrokeBrush();
			}
			return System.Windows.Media.Brushes.Black;
		}

		public static System.Windows.Media.Color GetUnselectedFillColor(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetUnselectedFillColor();
			}
			return System.Windows.Media.Colors.Black;
		}

		public static System.Windows.Media.Brush GetUnselectedFillBrush(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetUnselectedFillBrush();
			}
			return System.Windows.Media.Brushes.Black;
		}

        public static System.Windows.Media.Brush GetSelectedStrokeBrush(this WIVSMNote note)
		{
            WIVSMTrack track = note?.Parent?.Parent;
            if (track is not null)
			{
                return track.GetSelectedStrokeBrush();
            }
            return System.Windows.Media.Brushes.Black;
        }
        public static System.Windows.Media.Brush GetUnselectedStrokeBrush(this WIVSMNote note)
		{
            WIVSMTrack track = note?.Parent?.Parent;
            if (track is not null)
			{
                return track.GetUnselectedStrokeBrush();
            }
            return System.Windows.Media.Brushes.Black;
        }

        public static System.Windows.Media.Brush GetBackgroundFillBrush(this WIVSMNote note)
		{
            WIVSMTrack track = note?.Parent?.Parent;
            if (track is not null)
			{
                return track.GetSelectedFillBrush();
            }
            return System.Windows.Media.Brushes.Black;
        }

		public static System.Windows.Media.Color GetOverlayFillColor(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetOverlayFillColor();
			}
			return System.Windows.Media.Colors.Black;
		}

		public static System.Windows.Media.Brush GetOverlayFillBrush(this WIVSMNote note)
		{
			WIVSMTrack track = note?.Parent?.Parent;
			if (track is not null)
			{
				return track.GetOverlayFillBrush();
			}
			return System.Windows.Media.Brushes.Black;
		}
		#endregion

		#region From UserController

		/// <summary>
		/// Steps run in order, and the first failure returns false. Steps already applied are not
		/// undone, so a false result can leave the effect set but the vibrato or weights unchanged.
		/// </summary>
		public static bool SetEffect(this WIVSMNote note, bool isAttack, int dbID, int nameID)
		{
			if (note is null)
			{
				return false;
			}
			// The effect slot is picked by isAttack, and it is written before any database check.
			// Passing true to Set is what commits the IDs.
			WIVSMDvqm dvqm = note.GetDvqm(isAttack);
			if (dvqm is null || !dvqm.Set(dbID, nameID, true))
			{
				return false;
			}

			// Only a release effect touches vibrato. An attack effect skips straight to the HMM
			// weight step.
			if (!isAttack) // Release
			{
				VSMRelTick defVibratoDurationValue = VSMRelTick.Zero;
				const int defVibratoDepthCC = 64;
				const int defVibratoRateCC = 64;

				DatabaseManager dbm = App.DatabaseManager;
				if (dbm is null)
				{
					return false;
				}
				DvqmProperty dvqmProperty = null;
				// A negative dbID or nameID means no effect is chosen. In that case there is no
				// property lookup, dvqmProperty stays null, and the code takes the no-vibrato
				// branch.
				if (dbID >= 0 && nameID >= 0)
				{
					dvqmProperty = dbm.GetDvqmProperty(isAttack, dbID, nameID);
					if (dvqmProperty is null) // selected DB is wrong
					{
						return false;
					}
				}

				// When the release effect carries vibrato, the vibrato covers the whole note. The
				// depth and rate curves are then replaced by a single event each, at relative tick
				// zero, with the mid value 64.
				if (dvqmProperty?.HasVibrato == true)
				{
					note.VibratoType = VSMVibratoType.None;
					if (!note.SetVibratoDuration(note.DurationTick))
					{
						return false;
					}
					if (!note.RemoveAllVibratoEvents(VSMVibratoEventType.Depth))
					{
						return false;
					}
					if (!note.RemoveAllVibratoEvents(VSMVibratoEventType.Rate))
					{
						return false;
					}
					if (note.InsertVibratoEvent(defVibratoDurationValue, VSMVibratoEventType.Depth, defVibratoDepthCC) is null)
					{
						return false;
					}
					if (note.InsertVibratoEvent(defVibratoDurationValue, VSMVibratoEventType.Rate, defVibratoRateCC) is null)
					{
						return false;
					}
				}
				else
				{
					// Without vibrato in the effect, the vibrato duration drops to zero and all
					// depth and rate events are cleared.
					note.VibratoType = VSMVibratoType.None;
					if (!note.SetVibratoDuration(defVibratoDurationValue))
					{
						return false;
					}
					if (!note.RemoveAllVibratoEvents(VSMVibratoEventType.Depth))
					{
						return false;
					}
					if (!note.RemoveAllVibratoEvents(VSMVibratoEventType.Rate))
					{
						return false;
					}
				}
			}

			VSMRelTick defHmmWeightDurationValue = note.GetDefaultHmmWeightDuration(note.DurationTick);
			WIVSMDvqm opposite = note.GetDvqm(!isAttack);
			int hmmWeightValue;
			int defHmmWeightValue;
			// Weights are 0 when an effect is chosen or the opposite slot still holds one.
			// Otherwise both are 64. For example, clearing a release (dbID -1) on a note with an
			// empty attack gives pre 64 and post 64.
			if ((dbID >= 0 && nameID >= 0) || (opposite is not null && !opposite.IsEmpty))
			{
				hmmWeightValue = 0;
				defHmmWeightValue = 0;
			}
			else
			{
				hmmWeightValue = 64;
				defHmmWeightValue = 64;
			}
			// Check necessity
			if (note.HmmWeightDuration != defHmmWeightDurationValue.Value)
			{
				if (!note.SetHmmWeightDuration(defHmmWeightDurationValue))
				{
					return false;
				}
			}
			if (note.PreHmmWeight != hmmWeightValue || note.PostHmmWeight != defHmmWeightValue)
			{
				if (!note.SetHmmWeight(hmmWeightValue, defHmmWeightValue))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The returned note marks the end of the range affected by the lyric change.
		/// </summary>
		public static (bool, WIVSMNote) SetLyrics(this WIVSMNote note, string lyrics, int langID) => G2PAMultiLingualManager.SetLyrics(note, lyrics, langID);
        public static (bool, WIVSMNote) SetLyrics(this WIVSMNote note, string lyrics) => G2PAMultiLingualManager.SetLyrics(note, lyrics);

        /// <summary>
        /// The phonemes are reset from this note through the note that SetLyrics returned. If
        /// setting the lyrics fails, the phonemes are left alone.
        /// </summary>
        public static bool SetLyricsAndResetPhonemes(this WIVSMNote note, string lyrics)
		{
			(bool success, WIVSMNote nextNote) = note.SetLyrics(lyrics);
			if (!success)
			{
				return false;
			}
			return note.ResetPhonemes(nextNote);
		}

		public static bool SetLyricsAndResetPhonemes(this WIVSMNote note, string lyrics, int langID)
		{
			(bool success, WIVSMNote nextNote) = note.SetLyrics(lyrics, langID);
			if (!success)
			{
				return false;
			}
			return note.ResetPhonemes(nextNote);
		}

		public static bool SetPhonemes(this WIVSMNote note, string phonemes) => G2PAMultiLingualManager.SetPhonemes(note, phonemes);

		/// <summary>
		/// endNote bounds the run of notes whose phonemes are regenerated.
		/// </summary>
		public static bool ResetPhonemes(this WIVSMNote note, WIVSMNote endNote) => G2PAMultiLingualManager.ResetPhonemes(note, endNote);

		public static (bool, WIVSMNote) SetSyllables(this WIVSMNote note, G2PA.SyllablesData syllables, int syllablesSize, int langID) => G2PAMultiLingualManager.SetSyllables(note, syllables, syllablesSize, langID);

		public static System.Collections.Generic.List<Syllables> CandidatePhonemes(this WIVSMNote note, string lyrics) => G2PAMultiLingualManager.CandidatePhonemes(note, lyrics);

		public static bool DeleteNote(this WIVSMNote note) => G2PAMultiLingualManager.DeleteNote(note);
		#endregion
	}
}
