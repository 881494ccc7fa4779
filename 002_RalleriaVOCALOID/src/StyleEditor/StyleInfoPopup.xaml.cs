/*
 * Fills a popup's text fields with facts about the Style held in its style property: the ids of
 * MIDI effects that are not bypassed, the names of audio effects that are not bypassed, the vendor
 * of user styles, and the sub-genre and color tags. The fields are rebuilt each time the popup
 * opens, from whatever style is set at that moment, so the caller sets style before opening it. A
 * left click on the border closes the popup and clears the style. On malformed data several update
 * methods return early, leaving a field with its previous text; for the effect lists, an
 * unreadable effect empties the list instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ralleria.VOCALOID.VSStyle;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class StyleInfoPopup : Popup
    {
        private StyleViewModel vm = null;
        /// <summary>
        /// Read when the popup opens; a null style writes empty text to every field.
        /// </summary>
        public Style style
        {
            get; set;
        } = null;

        public StyleInfoPopup()
        {
            InitializeComponent();
        }

        private void OnPopupOpened(object sender, EventArgs e)
        {
            vm = this.DataContext as StyleViewModel;
            UpdateStyleInfoMidiEffect(style);
            UpdateStyleInfoAudioEffect(style);
            UpdateStyleInfoVendorName(style);
            UpdateStyleInfoTags(style);
        }

        /// <summary>
        /// Returns false when the effect is null, when a parameter before Bypass has no name, or
        /// when Bypass is not an int; otherwise true. isBypassed is set only when Bypass holds 1,
        /// so parameters [Gain, Bypass=1] give true and bypassed, while [Gain, Bypass=2] or no
        /// Bypass parameter at all give true and not bypassed.
        /// </summary>
        private static bool CheckEffectBypassStatus(Effect effect, out bool isBypassed)
        {
            isBypassed = false;
            if (effect == null)
            {
                return false;
            }
            var parameterNum = effect.NumParameter;
            // The scan stops at the first parameter named Bypass, so parameters after it are never
            // checked.
            for (ulong i = 0; i < parameterNum; ++i)
            {
                var p = effect.Parameter(i);
                if (string.IsNullOrEmpty(p?.Name))
                {
                    return false;
                }
                if (p.Name == "Bypass")
                {
                    if (p.Type != VSStyleEffectParameterType.Int)
                    {
                        return false;
                    }
                    if (p.ValueInt == 1)
                    {
                        isBypassed = true;
                    }
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// All or nothing: one null or unreadable effect discards the whole result, so no effects
        /// are listed. Otherwise the effects that are not bypassed come back in their input order.
        /// </summary>
        private static List<Effect> GetNotBypassedEffects(List<Effect> effects)
        {
            List<Effect> notBypassedEffects = new List<Effect>();

            foreach (var effect in effects)
            {
                if (effect == null)
                {
                    return new List<Effect>();
                }
                if (!CheckEffectBypassStatus(effect, out bool isBypassed))
                {
                    return new List<Effect>();
                }
                if (!isBypassed)
                {
                    notBypassedEffects.Add(effect);
                }
            }

            return notBypassedEffects;
        }

        private void UpdateStyleInfoMidiEffect(Style style)
        {
            string displayText = string.Empty;
            if (style != null)
            {
                var effects = style.GetEffectsInStyle(VSStyleEffectType.Midi);
                if (effects == null)
                {
                    // A null effect list returns before the field is written, so it keeps the text
                    // from an earlier opening.
                    return;
                }
                var effectsToDisplay = GetNotBypassedEffects(effects);
                // Ids are joined with ", " between entries; an empty id returns before the field
                // is written, so it keeps its earlier content rather than showing a partial list.
                foreach (var effect in effectsToDisplay)
                {
                    if (string.IsNullOrEmpty(effect?.Id))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(displayText))
                    {
                        displayText += ", ";
                    }
                    displayText += effect.Id;
                }
            }
            this.xStyleInfoExpression.Text = displayText;
        }

        private void UpdateStyleInfoAudioEffect(Style style)
        {
            string displayText = string.Empty;
            if (style != null)
            {
                var effects = style.GetEffectsInStyle(VSStyleEffectType.Audio);
                if (effects == null)
                {
                    return;
                }
                var effectsToDisplay = GetNotBypassedEffects(effects);
                foreach (var effect in effectsToDisplay)
                {
                    if (string.IsNullOrEmpty(effect?.Id))
                    {
                        return;
                    }
                    // Audio effects are shown by the name the effect engine reports for their id;
                    // if App.EffectEngine is null or gives no name, the update stops and the field
                    // keeps its earlier text.
                    var realEffectName = App.EffectEngine?.CollectedEffectName(effect.Id);
                    if (string.IsNullOrEmpty(realEffectName))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(displayText))
                    {
                        displayText += ", ";
                    }
                    displayText += realEffectName;
                }
            }
            this.xStyleInfoAudioEffect.Text = displayText;
        }

        private void UpdateStyleInfoVendorName(Style style)
        {
            string displayText = string.Empty;
            // The vendor is shown only for user styles; other style types, or a user style without
            // a vendor, show empty text.
            if (style != null && (style.Type == VSStyleType.User))
            {
                if (!string.IsNullOrEmpty(style.Vendor))
                {
                    displayText = style.Vendor;
                }
            }
            this.xStyleInfoVendorName.Text = displayText;
        }

        private void UpdateStyleInfoTags(Style style)
        {
            string subGenreTags = string.Empty;
            string colorTags = string.Empty;
            if (style != null)
            {
                var subGenreNum = style.NumSubGenre;
                // Separators go only between entries: sub-genres A, B, C produce "A, B, C". With
                // zero sub-genres the loop body never runs and the text stays empty.
                for (ulong i = 0; i < subGenreNum; ++i)
                {
                    var subGenre = style.SubGenre(i);
                    if (string.IsNullOrEmpty(subGenre))
                    {
                        // An empty sub-genre returns before either tag field is written, so both
                        // the sub-genre and color fields keep their previous text.
                        return;
                    }
                    if (i == (subGenreNum - 1))
                    {
                        subGenreTags += subGenre;
                    }
                    else
                    {
                        subGenreTags += subGenre + ", ";
                    }
                }

                var colorNum = style.NumColor;
                for (ulong i = 0; i < colorNum; ++i)
                {
                    var color = style.Color(i);
                    // An empty color also returns before the assignments, discarding the sub-genre
                    // text already built.
                    if (string.IsNullOrEmpty(color))
                    {
                        return;
                    }
                    if (i == (colorNum - 1))
                    {
                        colorTags += color;
                    }
                    else
                    {
                        colorTags += color + ", ";
                    }
                }
            }
            this.xStyleInfoSubGenreTag.Text = subGenreTags;
            this.xStyleInfoColorTag.Text = colorTags;
        }

        /// <summary>
        /// Marks the click handled so it stops here, and clears style so the next opening shows
        /// nothing stale unless a new style is set.
        /// </summary>
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsOpen = false;
            this.style = null;
            e.Handled = true;
        }
    }

}
