/*
 * A panel for choosing attack or release effects for notes and setting their strength, with
 * IsAttack choosing which kind. UpdateEffectIcon fills four category panels (pitch, dynamic, tone,
 * ornamentation) from the view model's effect manager. A click on a panel goes to that panel's
 * HitTest, which toggles the icon and applies or resets the effect; when an icon ends up selected,
 * the other three panels are cleared so at most one icon is selected across all of them. Moving
 * the parameter slider writes its value to the selected notes' effect inside one transaction. All
 * view model access goes through the application's main window and is looked up again on each use.
 */
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// AttackReleaseEffectControl.xaml 
    /// </summary>
    public partial class AttackReleaseEffectControl : ViewBase
    {
        /// <summary>
        /// True for attack effects and false for release effects; it is passed to every panel and
        /// manager call, so one control class serves both roles.
        /// </summary>
        public bool IsAttack
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Null when there is no current application or its main window is not a MainWindow.
        /// </summary>
        private MainWindow MainWindow
        {
            get
            {
                return Application.Current?.MainWindow as MainWindow;
            }
        }

        /// <summary>
        /// Null whenever the main window or its musical editor part is missing, so every caller
        /// checks before use.
        /// </summary>
        private MusicalEditorViewModel MusicalEditorVM
        {
            get
            {
                return this.MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            }
        }

        public AttackReleaseEffectControl()
        {
            InitializeComponent();
            // Read again on Loaded, since the main window may not be the application's yet.
            this.PitPanel.DataContext = this.MusicalEditorVM;
            this.DynPanel.DataContext = this.MusicalEditorVM;
            this.TonPanel.DataContext = this.MusicalEditorVM;
            this.OrnPanel.DataContext = this.MusicalEditorVM;
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            // Read again on load: at construction the main window was not yet the application's
            // main window, so the panels got null and could not apply an effect.
            this.PitPanel.DataContext = this.DynPanel.DataContext = this.TonPanel.DataContext = this.OrnPanel.DataContext = this.MusicalEditorVM;
            // Range and default come from Note constants and are set here, once, on the first
            // load.
            this.xParameterSlider.ControlDefaultValue = Note.attackReleaseEffectSliderDefaultValue;
            this.xParameterSlider.Minimum = Note.attackReleaseEffectSliderMinValue;
            this.xParameterSlider.Maximum = Note.attackReleaseEffectSliderMaxValue;
        }

        /// <summary>
        /// Handler for the panels' left-button press; sender is the panel that was clicked.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as AttackReleaseEffectPanel;
            if (panel == null)
            {
                return;
            }
            var pt = e.GetPosition(panel);
            // HitTest also changes the selection and applies or resets the effect, so this call
            // has side effects even when its result is ignored.
            var icon = panel.HitTest(pt, this.IsAttack);
            if (icon != null && icon.IsSelected == true)
            {
                // If select icon, deselect other icons of another panel.
                this.DeselectIcon(panel.Name);
            }
        }

        /// <summary>
        /// Applies the slider value to every selected note of the active track; it does nothing
        /// without a view model, an active track or a selected note.
        /// </summary>
        private void OnParameterKnobSliderValueChanged(object sender, RoutedEventArgs e)
        {
            MusicalEditorViewModel viewModel = this.MusicalEditorVM;
            if (viewModel == null)
            {
                return;
            }
            WIVSMMidiTrack activeTrack = viewModel.ActiveTrack;
            if (activeTrack == null)
            {
                return;
            }
            List<WIVSMNote> notes = activeTrack.SelectedNotes;
            if (notes.Any() == false)
            {
                return;
            }
            var value = this.xParameterSlider.Value;
            // Result starts false and is set by each SetTopFactor call; returning early from a
            // failed step leaves it false when the transaction is disposed, and if no note needed
            // a change it stays false.
            using (var tsc = new Transaction(viewModel.VSMSequence))
            {
                tsc.Result = false;
                WIVSMDvqm dvqm = null;
                foreach (var note in notes)
                {
                    // Notes without an effect of this kind are skipped rather than ending the
                    // loop.
                    dvqm = note.GetDvqm(this.IsAttack);
                    if (dvqm == null)
                    {
                        continue;
                    }
                    // Only differing factors are written, so dragging over the current value does
                    // not call SetTopFactor.
                    if (dvqm.TopFactor != value)
                    {
                        tsc.Result = dvqm.SetTopFactor((float)value);
                        if (tsc.Result == false)
                        {
                            return;
                        }
                    }

                    // The vibrato step below runs for release effects only.
                    if (this.IsAttack == true)
                    {
                        continue;
                    }

                    // Add/Change vibrato
                    var dvqmDB = App.DatabaseManager?.GetDvqmDBByID(dvqm.DBID);
                    var prop = dvqmDB?.GetDvqmPropertyByID(this.IsAttack, dvqm.NameID);
                    if (prop?.HasVibrato == true)
                    {
                        // Maps the slider value to a vibrato depth: value 1.0 gives 10*127/20 =
                        // 63.5, cut to 63; value 2.0 gives 127. The result is then clamped to the
                        // note's allowed depth range.
                        int depth = (int)((value * 10 * 127) / 20);
                        int minValue = note.GetMinVibratoEventValue(VSMVibratoEventType.Depth);
                        int maxValue = note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth);
                        if (depth < minValue)
                        {
                            depth = minValue;
                        }
                        else if (maxValue < depth)
                        {
                            depth = maxValue;
                        }

                        // Add/Change top depth
                        if ((note.VibratoDepth != depth) &&
                            (note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Depth, depth) == null))
                        {
                            tsc.Result = false;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds all four panels from scratch, so calling it again does not add the same icons
        /// twice.
        /// </summary>
        public void UpdateEffectIcon()
        {
            MusicalEditorViewModel viewModel = this.MusicalEditorVM;
            if (viewModel == null)
            {
                return;
            }
            this.ClearDisplayEffectIcon();

            var num = viewModel.AttackReleaseEffectManager.GetNumEffect(this.IsAttack);
            for (int i = 0; i < num; i++)
            {
                var icon = viewModel.AttackReleaseEffectManager.GetIconByIndex(this.IsAttack, i);
                if (icon == null)
                {
                    continue;
                }
                // Icons with a category outside the four panels are dropped and not shown.
                switch (icon.Category)
                {
                    case AttackReleaseEffectCategory.Pitch:
                        this.PitPanel.Icons.Add(icon);
                        break;
                    case AttackReleaseEffectCategory.Dynamic:
                        this.DynPanel.Icons.Add(icon);
                        break;
                    case AttackReleaseEffectCategory.Tone:
                        this.TonPanel.Icons.Add(icon);
                        break;
                    case AttackReleaseEffectCategory.Ornamentation:
                        this.OrnPanel.Icons.Add(icon);
                        break;
                    default:
                        break;
                }
            }
            // Each panel's height is recomputed from its new icon count so its scroll viewer can
            // scroll the whole grid.
            this.PitPanel.UpdatePanelHeight();
            this.DynPanel.UpdatePanelHeight();
            this.TonPanel.UpdatePanelHeight();
            this.OrnPanel.UpdatePanelHeight();
        }

        /// <summary>
        /// Clears every panel except the named one; the names come from nameof, so renaming a panel
        /// field keeps this in step.
        /// </summary>
        private void DeselectIcon(string panelName)
        {
            switch (panelName)
            {
                case nameof(this.PitPanel):
                    this.DynPanel.DeselectAll();
                    this.TonPanel.DeselectAll();
                    this.OrnPanel.DeselectAll();
                    break;
                case nameof(this.DynPanel):
                    this.PitPanel.DeselectAll();
                    this.TonPanel.DeselectAll();
                    this.OrnPanel.DeselectAll();
                    break;
                case nameof(this.TonPanel):
                    this.PitPanel.DeselectAll();
                    this.DynPanel.DeselectAll();
                    this.OrnPanel.DeselectAll();
                    break;
                case nameof(this.OrnPanel):
                    this.PitPanel.DeselectAll();
                    this.DynPanel.DeselectAll();
                    this.TonPanel.DeselectAll();
                    break;
                default:
                    break;
            }
        }

        public void ClearDisplayEffectIcon()
        {
            this.PitPanel.Icons.Clear();
            this.DynPanel.Icons.Clear();
            this.TonPanel.Icons.Clear();
            this.OrnPanel.Icons.Clear();
        }

        /// <summary>
        /// Clears all selection, then marks the icon matching dvqm in whichever panel holds it.
        /// When needsShowSelectedDvqm is true the panel scrolls to it and the tab switches to it;
        /// tab indices 0 to 3 follow the order pitch, dynamic, tone, ornamentation. A null dvqm
        /// leaves nothing selected.
        /// </summary>
        public void RestoreSelectAttackReleaseEffect(WIVSMDvqm dvqm, bool needsShowSelectedDvqm)
        {
            this.PitPanel.DeselectAll();
            this.DynPanel.DeselectAll();
            this.TonPanel.DeselectAll();
            this.OrnPanel.DeselectAll();
            if (this.PitPanel.RestoreSelectIcon(dvqm, this.PitScrollViewer, needsShowSelectedDvqm) == true && needsShowSelectedDvqm == true)
            {
                this.xTabControl.SelectedIndex = 0;
            }
            if (this.DynPanel.RestoreSelectIcon(dvqm, this.DynScrollViewer, needsShowSelectedDvqm) == true && needsShowSelectedDvqm == true)
            {
                this.xTabControl.SelectedIndex = 1;
            }
            if (this.TonPanel.RestoreSelectIcon(dvqm, this.TonScrollViewer, needsShowSelectedDvqm) == true && needsShowSelectedDvqm == true)
            {
                this.xTabControl.SelectedIndex = 2;
            }
            if (this.OrnPanel.RestoreSelectIcon(dvqm, this.OrnScrollViewer, needsShowSelectedDvqm) == true && needsShowSelectedDvqm == true)
            {
                this.xTabControl.SelectedIndex = 3;
            }
        }

        public void UpdateSliderValue(double value)
        {
            // Rounds to one decimal place, with halves away from zero: 0.25 becomes 0.3 and -0.25
            // becomes -0.3.
            this.xParameterSlider.RefreshUI(Math.Round(value, 1, MidpointRounding.AwayFromZero), true);
        }
    }
}
