/*
 * Shows the name of the first selected part in a side panel and drives a toggle that opens the
 * audio effect window for that part. Once loaded, it subscribes to the wave editor view model's
 * update event. Whenever it becomes visible, it asks that view model for a refresh so the name
 * catches up. UpdateView filters the broadcast flags. Selection and active-part changes, plus name
 * updates on audio parts, refresh the name box, while effect-selector changes sync the toggle with
 * the effect window's current part. Every lookup goes through the application's main window, so
 * each one yields null when that chain is broken.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public partial class AudioPartInspector : UserControl
    {
        /// <summary>
        /// Each of these is re-resolved on every access; any missing link in the chain makes the
        /// result null.
        /// </summary>
        private MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;
        private MainViewModel? MainVM => this.MainWindow?.DataContext as MainViewModel;
        private Sequence? Sequence => MainVM?.Sequence;
        private WIVSMSequence? VSMSequence => this.MainVM?.VSMSequence;
        private WaveEditorViewModel? WaveEditorVM => this.MainWindow?.xWaveEditorDiv?.DataContext as WaveEditorViewModel;

        /// <summary>
        /// A null (indeterminate) toggle state counts as not checked.
        /// </summary>
        public Boolean IsCheckedPartEffectButton => this.xEffectButton.IsChecked.GetValueOrDefault();

        public AudioPartInspector()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            if (this.WaveEditorVM is WaveEditorViewModel waveEditorVM)
            {
                // Connects UpdateView to the wave editor's broadcasts; nothing is subscribed if
                // the view model isn't reachable yet.
                waveEditorVM.UpdateViewEvent += this.UpdateView;
            }
        }

        private void OnIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // The inspector has been opened: it and its view catch up with the selected part.
            if (e.NewValue is true)
            {
                this.WaveEditorVM?.DoUpdateView(this, UpdateViewTypeFlag.RefreshAudioPartInspector);
            }
        }

        private void UpdateViews()
        {
            if (this.VSMSequence is not WIVSMSequence vsmSequence)
            {
                return;
            }
            // An empty name is shown when nothing is selected.
            this.xPartNameTextBox.SetText(vsmSequence.FirstSelectedPart?.Name ?? "");
        }

        private void UpdateView(Object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, Object? addition = null)
        {
            // The Null flag carries no change, so it is dropped before the switch.
            if (typeFlags.Equals(UpdateViewTypeFlag.Null))
            {
                return;
            }
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.RefreshAudioPartInspector:
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.PartSelectionChanged:
                    this.UpdateViews();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // Only a name update on an audio part can change what this panel shows.
                    if (observer?.ObjectsType == typeof(WIVSMAudioPart) && observer.NotifyType == VSMNotifyType.DidUpdateName)
                    {
                        this.UpdateViews();
                    }
                    break;
                case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                    if (this.MainWindow is MainWindow mainWindow)
                    {
                        // The toggle is synced only while the effect window is shown; addition
                        // carries the part whose effects that window now displays.
                        if (mainWindow.AudioEffectWindow is AudioEffectWindow audioEffectWindow && audioEffectWindow.IsVisible)
                        {
                            if ((addition as WIVSMPart) is WIVSMPart selectedPart)
                            {
                                // Writes through the main window's inspector instance, and presses
                                // the toggle only when that part is the first selected one.
                                mainWindow.xRightZone.xAudioPartInspector.xEffectButton.IsChecked = selectedPart.Equals(this.VSMSequence?.FirstSelectedPart);
                            }
                            else
                            {
                                mainWindow.xRightZone.xAudioPartInspector.xEffectButton.IsChecked = false;
                            }
                        }
                    }
                    break;
            }
        }

        // 編集ボタンをクリック
        private void OnEffectButtonClick(Object sender, RoutedEventArgs e)
        {
            if (this.MainVM is MainViewModel mainVM && this.Sequence?.VSMSequence is WIVSMSequence vsmSequence &&
                vsmSequence.FirstSelectedPart is WIVSMPart part)
            {
                mainVM.ShowAudioEffectWindow(part);
            }
            else
            {
                // With nothing to open, the toggle is released so it doesn't stay pressed.
                this.xEffectButton.IsChecked = false;
            }
        }
    }
}
