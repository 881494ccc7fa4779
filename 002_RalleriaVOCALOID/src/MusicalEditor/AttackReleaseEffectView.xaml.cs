/*
 * Keeps the note inspector's attack and release effect controls in step with the selected note.
 * After the control loads, it subscribes once to the view model's update event. UpdateView filters
 * each notification by its flag and, for the relevant ones, calls
 * UpdateAttackReleaseEffectControl. That method refreshes the shared effect lists for the selected
 * notes and then pushes the first selected note's attack and release effects into the two child
 * controls. The boolean argument is true for track, part, singer and inspector refreshes and false
 * for note-level changes. It is passed on to the child controls as the request to show the
 * selected effect.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class AttackReleaseEffectView : UserControl
    {
        /// <summary>
        /// Registered without metadata, so KnobEnabled starts as false until a selected note has
        /// been shown.
        /// </summary>
        public static readonly DependencyProperty KnobEnabledProperty = DependencyProperty.Register("KnobEnabled", typeof(Boolean), typeof(AttackReleaseEffectView));

        private MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;
        /// <summary>
        /// This view model comes from the main window's editor area, not from this control's own
        /// DataContext; UpdateView checks the latter, UpdateAttackReleaseEffectControl reads
        /// through the former.
        /// </summary>
        private MusicalEditorViewModel? MusicalEditorVM => this.MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        public Boolean KnobEnabled
        {
            get => (Boolean)this.GetValue(KnobEnabledProperty);
            set => this.SetValue(KnobEnabledProperty, value);
        }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public AttackReleaseEffectView()
        {
            this.InitializeComponent();

            // Subscription waits for Loaded so the check in OnLoaded sees the DataContext the
            // control has when first shown.
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// If the DataContext is not a MusicalEditorViewModel at first load, UpdateView is never
        /// subscribed, because this handler removes itself either way.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MusicalEditorViewModel viewModel)
            {
                viewModel.UpdateViewEvent += this.UpdateView;
            }

            // Detaching here stops a later reload of the control from adding UpdateView to the
            // event a second time.
            this.Loaded -= this.OnLoaded;
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            if (this.DataContext is not MusicalEditorViewModel)
            {
                return;
            }

            // Cases match exact values, so a notification carrying several flags combined matches
            // no case and is ignored.
            switch (typeFlags)
            {
            case UpdateViewTypeFlag.ActiveTrackChanged:
                this.UpdateAttackReleaseEffectControl(true);
                break;
            case UpdateViewTypeFlag.NoteChanged:
                this.UpdateAttackReleaseEffectControl(false);
                break;
            case UpdateViewTypeFlag.NoteAttackReleaseEffectChanged:
            case UpdateViewTypeFlag.DvqmAttackReleaseEffectChanged:
                this.UpdateAttackReleaseEffectControl(false);
                break;
            case UpdateViewTypeFlag.ModelChanged:
                // Model changes only matter when MIDI parts are inserted, removed or change
                // singer, since these can change the voice banks behind the effect lists; every
                // other notification is dropped.
                if (observer is not null && observer.ObjectsType == typeof(WIVSMMidiPart))
                {
                    switch (observer.NotifyType)
                    {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUpdateSinger:
                        this.UpdateAttackReleaseEffectControl(true);
                        break;
                    default:
                        break;
                    }
                }
                break;
            case UpdateViewTypeFlag.RefreshNoteInspector:
                this.UpdateAttackReleaseEffectControl(true);
                break;
            default:
                break;
            }
        }

        private void UpdateAttackReleaseEffectControl(Boolean needsShowSelectedDvqm)
        {
            var mainWindow = this.MainWindow;
            // When the inspector is hidden or shows another panel, nothing is touched, including
            // KnobEnabled, which keeps its last value.
            if (mainWindow is null || mainWindow.IsRightZoneHidden || mainWindow.RightZoneType != RightZoneTypeEnum.NoteInspector)
            {
                return;
            }

            var activeTrack = this.MusicalEditorVM?.ActiveTrack;
            if (activeTrack is null || activeTrack.Type != VSMTrackType.Midi)
            {
                return;
            }

            var selectedNotes = activeTrack.SelectedNotes;
            if (selectedNotes.Count == 0)
            {
                this.KnobEnabled = false;
                return;
            }

            // Only the first selected note's effects are shown, while the manager below is
            // refreshed for every selected note.
            var note = selectedNotes.FirstOrDefault();
            if (note is null)
            {
                this.KnobEnabled = false;
                return;
            }

            // The shared icon lists are rebuilt for the voice banks of all selected notes' parts
            // before either child control is updated.
            this.MusicalEditorVM?.AttackReleaseEffectManager.Update(selectedNotes);

            this.xAttackEffectControl.UpdateEffectIcon();
            var attackDvqm = note.GetDvqm(true);
            Boolean isEnableAttackDvqm = false;
            // The slider is enabled only when the note has an effect with a real database ID. An
            // effect object with ID -1 still restores the selection and slider value, but
            // leaves the slider disabled.
            if (attackDvqm is not null && attackDvqm.DBID != -1)
            {
                isEnableAttackDvqm = true;
            }
            this.xAttackEffectControl.xParameterSlider.IsEnabled = isEnableAttackDvqm;
            // With no attack effect on the note, the slider is disabled and the control keeps its
            // previous selection and slider value.
            if (attackDvqm is not null)
            {
                this.xAttackEffectControl.RestoreSelectAttackReleaseEffect(attackDvqm, needsShowSelectedDvqm);
                this.xAttackEffectControl.UpdateSliderValue(attackDvqm.TopFactor);
            }

            this.xReleaseEffectControl.UpdateEffectIcon();
            var releaseDvqm = note.GetDvqm(false);
            Boolean isEnableReleaseDvqm = false;
            if (releaseDvqm is not null && releaseDvqm.DBID != -1)
            {
                isEnableReleaseDvqm = true;
            }

            this.xReleaseEffectControl.xParameterSlider.IsEnabled = isEnableReleaseDvqm;
            if (releaseDvqm is not null)
            {
                this.xReleaseEffectControl.RestoreSelectAttackReleaseEffect(releaseDvqm, needsShowSelectedDvqm);
                this.xReleaseEffectControl.UpdateSliderValue(releaseDvqm.TopFactor);
            }

            // Set to true once a note exists, even if it has neither an attack nor a release
            // effect.
            this.KnobEnabled = true;
        }
    }
}
