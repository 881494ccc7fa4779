/*
 * Provides the header panel of the tempo track. It sizes itself through the TrackHeight dependency
 * property whenever the track editor view model reports a sequence or tempo-height change. A
 * single click on its text block opens an inline tempo text box, and the value is written back to
 * the tempo when keyboard focus leaves. The three header behaviors are attached in OnLoaded, once
 * a TrackEditorViewModel DataContext exists. hideWhenLostFocus is shared by the context-menu
 * handlers and the lost-focus handler.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TempoHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class TempoHeaderView : HeaderViewBase
    {
        /// <summary>
        /// Registered dependency property for the panel height; only UpdateTrackHeight writes it,
        /// through the private setter below.
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty =
            DependencyProperty.Register("TrackHeight", typeof(double), typeof(TempoHeaderView));
        private double TrackHeight
        {
            set { SetValue(TrackHeightProperty, value); }
        }

        /// <summary>
        /// Normally true; OnContextMenuOpening clears it so that the next LostKeyboardFocus leaves
        /// the text box open, and OnTextBoxLostKeyboardFocus sets it back to true.
        /// </summary>
        private bool hideWhenLostFocus = true;

        public TempoHeaderView()
        {
            InitializeComponent();
            // The text box takes its pattern and maximum length from Design.Sequence, and its
            // focus callbacks are delegates rather than routed events.
            xTempoTextBox.Regex = new Regex( Design.Sequence.tempoTextRegexPattern );
            xTempoTextBox.MaxLength = Design.Sequence.maxTempoTextLength;
            xTempoTextBox.GotFocusHandler = new Action<object>(OnTextBoxGotFocus);
            xTempoTextBox.LostKeyboardFocusHandler = new Action<object>(OnTextBoxLostKeyboardFocus);
            xTempoTextBox.LostFocusHandler += OnTextBoxLostFocus;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a TrackEditorViewModel, the method returns without unsubscribing, so it runs
            // again on the next Loaded event.
            var vm = DataContext as TrackEditorViewModel;
            if(vm == null) {
                return;
            }

            vm.UpdateViewEvent += UpdateView;
            // 操作のビヘイビアを付ける (ビュー・モデルが分かってから)
            var behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(this);
            behaviors.Add(new TempoHeaderViewIdleBehavior());
            behaviors.Add(new TempoHeaderViewIsDoubleClickBottomEdgeBehavior());
            behaviors.Add(new TempoHeaderViewTrackHeightChangeBehavior());
            // Unsubscribing makes a later Loaded event unable to add a second UpdateViewEvent
            // subscription or duplicate behaviors.
            Loaded -= OnLoaded;
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // コンテキストメニューが表示された場合、テキストボックスのフォーカスが
            // LostKeyboardFocus になるが、テキストボックスの非表示を抑止する

            hideWhenLostFocus = false;
        }

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// The idle behavior calls this to decide whether the pointer is on the resize edge.
        /// </summary>
        public bool CheckHeaderBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, xHeaderPanel);
        }

        protected override void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        {
            if(typeFlags == UpdateViewTypeFlag.Null) {
                // 更新の必要はない
                return;
            }

            var vm = DataContext as TrackEditorViewModel;
            if(vm == null) {
                return;
            }

            // The switch compares exact values, so only the plain SequenceChanged and
            // TempoTrackHeightChanged flags trigger a refresh; any other value is ignored.
            switch(typeFlags) {
            case UpdateViewTypeFlag.SequenceChanged:
                UpdateTrackHeight(vm);
                break;

            case UpdateViewTypeFlag.TempoTrackHeightChanged:
                UpdateTrackHeight(vm);
                break;
            }
        }

        /// <summary>
        /// The height is 0 when there is no sequence or the tempo track is folded; otherwise it is
        /// HeightTempoTrack, e.g. folded with HeightTempoTrack 80 gives 0.
        /// </summary>
        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            WIVSMSequence seq = vm?.VSMSequence;
            if(seq == null) {
                TrackHeight = 0.0;
            } else {
                if(seq.IsTempoTrackFolded) {
                    TrackHeight = 0.0;
                } else {
                    TrackHeight = seq.HeightTempoTrack;
                }
            }
        }

        private void OnTextBlockMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first click of a sequence opens the box; the second click of a double-click
            // is ignored.
            if(e.ClickCount != 1) {
                return;
            }

            // Editing state comes from the main window's MainViewModel, not from this view's
            // DataContext.
            var vm = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            if(vm == null) {
                return;
            }

            var player = App.AudioPlayer;
            if(player == null) {
                return;
            }

            // In VST or VST-with-ReWire mode with global tempo enabled, or ARA mode with ARA tempo
            // enabled, the click does nothing; other connect modes always allow editing.
            switch(player.ConnectMode) {
            case VEConnectMode.VST:
            case VEConnectMode.VSTWithReWire:
                if(vm.VSMSequence != null && vm.VSMSequence.IsGlobalTempoEnabled) {
                    return; // テンポを変更できない
                }
                break;
            case VEConnectMode.VSTWithARA:
                if(vm.VSMSequence != null && vm.VSMSequence.IsARATempoEnabled) {
                    return; // テンポを変更できない
                }
                break;
            }

            // テンポのテキストボックスを表示する
            var tempo = vm.GetTempoBeforeEqualPosition(vm.SongPosition);
            if(tempo != null) {
                xTempoTextBox.Target = tempo;
                // Tempo values are stored in hundredths, so 12000 shows as "120" and 12050 as
                // "120.5"; the invariant culture keeps '.' as the decimal separator whatever the
                // locale.
                xTempoTextBox.Text = (tempo.Value / 100.0f).ToString("0.##", CultureInfo.InvariantCulture);
                xTempoTextBox.Visibility = Visibility.Visible;
                // Focus is queued on the dispatcher so that it runs after this mouse handler
                // finishes, once the box has been made visible.
                Dispatcher.BeginInvoke(new Func<bool>(() => { return xTempoTextBox.Focus(); }));
            }
        }

        private void OnTextBoxGotFocus(object sender)
        {
            var textbox = sender as TextBox;
            if(textbox == null) {
                return;
            }

            // SelectAll is queued so that it runs after the focus change finishes, leaving the
            // whole value selected for overwriting.
            Dispatcher.InvokeAsync(() => {
                System.Threading.Tasks.Task.Delay(0);
                textbox.SelectAll();
            });
        }

        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            if(sender is not RegexTextBox box) return;

            // The box is hidden in every normal case, and the value is committed unless the box
            // reports IsCancelled; a loss caused by a key press also moves focus to the track
            // view.
            if(hideWhenLostFocus) {
                box.Visibility = Visibility.Hidden;
                if(!box.IsCancelled) {
                    TextBoxDidEndEditing(box);
                }

                if(box.IsLostFocusByKeydown) {
                    (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView?.Focus();
                }
            } else {
                // The suppression set by the context menu covers exactly one focus loss.
                hideWhenLostFocus = true;
            }
        }

        // キー操作なしにフォーカスが外れたら、トラックビューにフォーカスを戻す
        private void OnTextBoxLostFocus(object sender)
        {
            if(sender is RegexTextBox box) {
                if(!box.IsLostFocusByKeydown) {
                    // Focus is not taken back when another TextBox now holds focus.
                    if(FocusManager.GetFocusedElement(Application.Current?.MainWindow) is not TextBox) {
                        (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView?.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the sequence from the main window's view model; missing sequence, missing box or a
        /// target that is not a WIVSMTempo ends without change.
        /// </summary>
        private void TextBoxDidEndEditing(RegexTextBox regexTextBox)
        {
            WIVSMSequence seq = (Application.Current?.MainWindow as MainWindow)?.
                DataContext is MainViewModel mainVm ?
                mainVm.VSMSequence : null;
            if(seq == null) {
                return;
            }

            if(regexTextBox == null || regexTextBox.Target is not WIVSMTempo wiTempo) {
                return;
            }

            // Unparsable text is dropped silently.
            if(double.TryParse(regexTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double newVal)) {
                // The text is scaled to hundredths, rounded and clamped to [WIVSMTempo.MinValue,
                // WIVSMTempo.MaxValue]; e.g. "120.456" gives 12045.6, which rounds to 12046.
                int newValue = (int)Math.Min(WIVSMTempo.MaxValue, Math.Max(WIVSMTempo.MinValue, Math.Round(newVal * 100.0)));
                // Writing the same value is skipped, so no Transaction is opened for an unchanged
                // tempo.
                if(newValue != wiTempo.Value) {
                    using(new Transaction(seq)) {
                        wiTempo.Value = newValue;
                    }
                }
            }
        }
    }
}
