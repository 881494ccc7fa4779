/*
 * Inspector panel for the selected MIDI part. It reaches the main window, its view model and the
 * VSM sequence through static properties that are resolved again on every access, so any of them
 * can be null. On load it subscribes UpdateView to the musical editor view model's
 * UpdateViewEvent. That handler restores disclosure states from user settings, shows the part name
 * and track-type icon, syncs the effect button with the audio effect window, and refreshes the
 * style view when effects change. Button handlers open the effect window for the selected part and
 * save the voice disclosure state to user settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralleria.VOCALOID.SingerEditor;
using Ralleria.VOCALOID.StyleEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Interaction logic for MidiPartInspector.xaml
    /// </summary>
    public partial class MidiPartInspector : UserControl
    {
        #region プロパティ

        /// <summary>
        /// Null when there is no current application or the main window is of another type; that
        /// null flows through MainVM, Sequence and VSMSequence.
        /// </summary>
        private static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        private static MainViewModel MainVM => MainWindow?.DataContext as MainViewModel;

        private static Sequence Sequence => MainVM?.Sequence;

        private static WIVSMSequence VSMSequence => MainVM?.VSMSequence;

        private static MusicalEditorViewModel MusicalEditorVM => MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        /// <summary>
        /// An indeterminate (null) IsChecked counts as unchecked.
        /// </summary>
        public bool IsCheckedPartEffectButton => xEffectButton.IsChecked.GetValueOrDefault();

        /// <summary>
        /// Null when nothing is selected or the first selected part is not a MIDI part; otherwise
        /// the track that owns that part.
        /// </summary>
        private static WIVSMMidiTrack FirstSelectedMidiTrack
        {
            get
            {
                if (VSMSequence?.FirstSelectedPart is not WIVSMMidiPart part) return null;
                return part.Parent;
            }
        }

        #endregion

        #region 初期化 & 終了

        public MidiPartInspector()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribes only if the musical editor view model exists at load time; if it does
            // not, this inspector receives no view updates.
            if (MusicalEditorVM is { } musicalEditorVM) musicalEditorVM.UpdateViewEvent += UpdateView;
        }

        #endregion

        #region 内部メソッド

        private void UpdatePartName()
        {
            if (VSMSequence == null) return;
            // With no selected part the name is empty, so the text box is cleared.
            string partName = VSMSequence.FirstSelectedPart?.Name ?? string.Empty;
            xPartNameTextBox.SetText(partName);
        }

        private void UpdateViews()
        {
            UpdatePartName();
            // Only Midi and MidiAi tracks swap the header icon; any other type, or no track,
            // leaves the previous icon in place.
            switch (FirstSelectedMidiTrack?.Type)
            {
                case VSMTrackType.Midi:
                    // The icon is looked up from the title element, so its own resources and those
                    // of its ancestors are searched; WPF's FindResource throws if the key is not
                    // found.
                    xMIDIHeaderControlIconViewbox.Child = xPartInspectorTitle.FindResource("TrackKindIconV") as Viewbox;
                    break;

                case VSMTrackType.MidiAi:
                    xMIDIHeaderControlIconViewbox.Child = xPartInspectorTitle.FindResource("TrackKindIconAI") as Viewbox;
                    break;
            }
        }

        private void RefreshMidiPartInspector()
        {
            bool voiceClosed = UserSettings.Instance.MidiPartInspectorVoiceClosed;
            // A checked disclosure button means the section is closed; each button is written only
            // when it differs from the stored value.
            if (VoiceDisclosureButton.IsChecked != voiceClosed) VoiceDisclosureButton.IsChecked = voiceClosed;
            // When the style section is absent, only the voice state is restored.
            if (xStyleDiv != null)
            {
                bool stylePresetClosed = UserSettings.Instance.MidiPartInspectorStylePresetClosed;
                if (xStyleDiv.StyleSearchDisclosureButton.IsChecked != stylePresetClosed) xStyleDiv.StyleSearchDisclosureButton.IsChecked = stylePresetClosed;
                bool styleClosed = UserSettings.Instance.MidiPartInspectorStyleClosed;
                if (xStyleDiv.StyleCustomizeDisclosureButton.IsChecked != styleClosed) xStyleDiv.StyleCustomizeDisclosureButton.IsChecked = styleClosed;
            }
        }

        #endregion

        #region アップデート イベント

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null) return;
            if (MainWindow is not { } mainWindow || MainVM is not { } || VSMSequence == null) return;
            // The flags are compared with == per case, so a value with several flags combined
            // matches none of the cases and is ignored.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.RefreshMidiPartInspector:
                    RefreshMidiPartInspector();
                    UpdateViews();
                    break;

                case UpdateViewTypeFlag.RefreshNoteInspector:
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    // Only model changes on MIDI parts count; renaming, changing the singer,
                    // inserting and removing all redraw the name and the icon, and other notify
                    // types are ignored.
                    if (observer?.ObjectsType == typeof(WIVSMMidiPart))
                    {
                        switch (observer.NotifyType)
                        {
                            case VSMNotifyType.DidUpdateName:
                                UpdateViews();
                                break;
                            case VSMNotifyType.DidUpdateSinger:
                                UpdateViews();
                                break;
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                                UpdateViews();
                                break;
                        }
                    }
                    break;

                case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                    // While the effect window is visible, the effect button shows whether that
                    // window is showing the selected part. For example, if the selector switches
                    // to a different part, or to something that is not a part, the button is
                    // unchecked; if the window is hidden, the button is left as it is.
                    if (mainWindow.AudioEffectWindow is { } audioEffectWindow && audioEffectWindow.IsVisible)
                    {
                        if (addition is WIVSMPart part)
                        {
                            mainWindow.xRightZone.xMidiPartInspector.xEffectButton.IsChecked = part.Equals(VSMSequence?.FirstSelectedPart);
                        }
                        else
                        {
                            mainWindow.xRightZone.xMidiPartInspector.xEffectButton.IsChecked = false;
                        }
                    }
                    break;

                case UpdateViewTypeFlag.AudioEffectBypassChanged:
                case UpdateViewTypeFlag.AudioEffectInsertionChanged:
                case UpdateViewTypeFlag.AudioEffectValueChanged:
                case UpdateViewTypeFlag.AudioEffectPositionChanged:
                    // Any change to effect bypass, insertion, value or position refreshes the
                    // style customize view.
                    xStyleDiv.xStyleCustomize.UpdateViews();
                    break;
            }
        }

        #endregion

        #region イベント ハンドル

        private void OnEffectButtonClick(object sender, RoutedEventArgs e)
        {
            // The window opens only when the first selected part is a MIDI part.
            if (MainVM is { } mainVM
                && Sequence is { } sequence
                && sequence.VSMSequence is { } vsmSequence
                && vsmSequence.FirstSelectedPart is WIVSMMidiPart part)
            {
                mainVM.ShowAudioEffectWindow(part);
                return;
            }

            // Reverts the toggle the click just checked, so the button does not stay on without an
            // effect window.
            xEffectButton.IsChecked = false;
        }

        private void OnInspectorScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only vertical scrolling closes the style info popup; purely horizontal scrolling
            // leaves it open.
            if (e.VerticalChange != 0)
            {
                xStyleDiv?.xStyleSearch?.CloseStyleInfoPopup();
            }
        }

        private void OnVoiceDisclosureButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is not ToggleButton button) return;
            // A null checked state is saved as false (open); RefreshMidiPartInspector later reads
            // this setting back onto the button.
            bool value = button.IsChecked.GetValueOrDefault();
            UserSettings.Instance.RegisterMidiPartInspectorVoiceClosed(value);
        }

        #endregion
    }
}
