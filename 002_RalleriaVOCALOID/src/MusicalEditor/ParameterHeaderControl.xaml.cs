/*
 * Drives the header panel beside the control-parameter area: a combo box that picks the parameter
 * type and a text box that shows and edits the value of the current selection. On load it
 * subscribes to the view model's UpdateView event, restores the parameter type from user settings,
 * and fills the combo box with the list for the active track's type. Each view-model notification
 * re-reads the selected notes or controllers, picks the input regex and max length for the type,
 * and shows the first value, or "-" with the box disabled when nothing is selected. When the box
 * loses keyboard focus its text is parsed, clamped and written to every selected note or
 * controller within one Transaction. The part that was active when editing began is held in a
 * field, so a part switch during an edit commits the pending text before the display is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ParameterHeaderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ParameterHeaderControl : UserControl
    {
        #region DependencyProperty
        /// <summary>
        /// 使用可能なコントロールパラメータの配列
        /// </summary>
        public List<ControlParameterTypeEnum> ControlParameterTypes
        {
            get { return (List<ControlParameterTypeEnum>)GetValue(ControlParameterTypesProperty); }
            set { SetValue(ControlParameterTypesProperty, value); }
        }

        /// <summary>
        /// 表示用のコントロールパラメータの値
        /// </summary>
        public string ControlParameterValue
        {
            get { return (string)GetValue(ControlParameterValueProperty); }
            set { SetValue(ControlParameterValueProperty, value); }
        }

        /// <summary>
        /// Set to false by UpdateControlParameterIndicatedValue when nothing is selected;
        /// UpdateView checks it before committing a pending edit on a part switch.
        /// </summary>
        public bool IsEnabledControlParameterValueTextBox
        {
            get { return (bool)GetValue(IsEnabledControlParameterValueTextBoxProperty); }
            set { SetValue(IsEnabledControlParameterValueTextBoxProperty, value); }
        }

        /// <summary>
        /// The metadata default is one list object created once for the property, so every control
        /// shares it until UpdateControlParameterComboBox assigns one of the per-instance lists
        /// below.
        /// </summary>
        private static readonly DependencyProperty ControlParameterTypesProperty =
            DependencyProperty.Register("ControlParameterTypes",
                                                                                typeof(List<ControlParameterTypeEnum>),
                                                                                typeof(ParameterHeaderControl),
                                                                                new PropertyMetadata(new List<ControlParameterTypeEnum>()));

        private static readonly DependencyProperty ControlParameterValueProperty =
          DependencyProperty.Register("ControlParameterValue",
                                                                                typeof(string),
                                                                                typeof(ParameterHeaderControl),
                                                                                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so the box starts enabled until the first display update finds no
        /// selection.
        /// </summary>
        private static readonly DependencyProperty IsEnabledControlParameterValueTextBoxProperty =
            DependencyProperty.Register("IsEnabledControlParameterValueTextBox", typeof(bool), typeof(ParameterHeaderControl), new PropertyMetadata(true));

        /// <summary>
        /// Normally true; OnContextMenuOpening clears it so that the focus loss caused by opening
        /// the context menu neither commits nor resets the text, and OnTextBoxLostKeyboardFocus
        /// sets it back after skipping once.
        /// </summary>
        private bool hideWhenLostFocus;
        /// <summary>
        /// Part that was active when the box got focus; non-null means an edit may be committed. It
        /// is cleared after a commit and on every ActivePartChanged, so one edit is never written
        /// twice.
        /// </summary>
        private WIVSMMidiPart? textBoxEditingTargetPart;
        #endregion

        #region 公開プロパティ
        /// <summary>
        /// 初期値。MIDI AI の場合の設定
        /// </summary>
        private ControlParameterTypeEnum DefaultMidiAiControlParameterType => MidiAiControlParameterTypes[0];

        /// <summary>
        /// 初期値。MIDIの場合の設定
        /// </summary>
        private ControlParameterTypeEnum DefaultMidiControlParameterType => MidiControlParameterTypes[0];

        /// <summary>
        /// Reads the current type from the view model on every access; falls back to Velocity when
        /// the DataContext is not a MusicalEditorViewModel.
        /// </summary>
        private ControlParameterTypeEnum ControlParameterType => (DataContext as MusicalEditorViewModel)?.ControlParameterType ?? ControlParameterTypeEnum.Velocity;
        #endregion

        #region プライベートプロパティ
        /// <summary>
        /// MIDI AI の場合のコントロールパラメータの配列
        /// </summary>
        private readonly List<ControlParameterTypeEnum> MidiAiControlParameterTypes = new()
        {
            ControlParameterTypeEnum.Dynamics,
            ControlParameterTypeEnum.PitchBend,
            ControlParameterTypeEnum.PitchBendSensitivity,
            ControlParameterTypeEnum.S5Air,
            ControlParameterTypeEnum.S5Character,
            ControlParameterTypeEnum.Expression
        };
        /// <summary>
        /// MIDIの場合のコントロールパラメータの配列
        /// </summary>
        private readonly List<ControlParameterTypeEnum> MidiControlParameterTypes = new()
        {
            ControlParameterTypeEnum.Velocity,
            ControlParameterTypeEnum.Dynamics,
            ControlParameterTypeEnum.PitchBend,
            ControlParameterTypeEnum.PitchBendSensitivity,
            ControlParameterTypeEnum.Exciter,
            ControlParameterTypeEnum.Growl,
            ControlParameterTypeEnum.XSynth,
            ControlParameterTypeEnum.Breathiness,
            ControlParameterTypeEnum.Air,
            ControlParameterTypeEnum.Mouth,
            ControlParameterTypeEnum.Character,
            ControlParameterTypeEnum.Brightness,
            ControlParameterTypeEnum.Clearness,
            ControlParameterTypeEnum.PortamentoTiming
        };
        /// <summary>
        /// Reached through the application's main window; null when that window is not a MainWindow
        /// or the nested view is missing, so every use goes through "?.". Used to hand keyboard
        /// focus back after editing.
        /// </summary>
        private PianorollView? PianorollView => (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollView;

        /// <summary>
        /// Shown when no note or controller is selected. Typed back in as input,
        /// SetControlParameterValue turns it into "0" and applies 0 to the selection.
        /// </summary>
        private const string textBoxDisableText = "-";
        #endregion

        public ParameterHeaderControl()
        {
            // Set before InitializeComponent and before the focus handlers are wired, so the first
            // focus loss is handled as a normal commit.
            hideWhenLostFocus = true;
            InitializeComponent();

            // The handlers are assigned as delegate properties of the box, which exists only after
            // InitializeComponent has run.
            xControlParameterValueTextBox.GotFocusHandler = OnTextBoxGotFocus;
            xControlParameterValueTextBox.LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus;
            xControlParameterValueTextBox.LostFocusHandler = OnTextBoxLostFocus;
        }

        #region イベントハンドラ
        /// <summary>
        /// ロード完了イベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">イベント引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MusicalEditorViewModel viewModel)
            {
                // UpdateView is the only path by which later model changes reach this control.
                viewModel.UpdateViewEvent += UpdateView;
                // The stored setting is cast to the enum; UpdateControlParameterComboBox may still
                // replace it if the type does not exist for the active track's kind.
                viewModel.ControlParameterType = (ControlParameterTypeEnum)UserSettings.Instance.ControlParameterType;

                if (viewModel.ActiveTrack is { } activeTrack)
                {
                    // isInitialize is true so the combo box's SelectedItem is set explicitly on
                    // first load.
                    UpdateControlParameterComboBox(activeTrack, true);
                }
            }

            xUIControlParameterHeaderGridLine.BrushBase = this.GetFreezedBrush("BrushFF8F8F8F");
            // Detaching makes the body run once, so UpdateView is not subscribed a second time if
            // the control is loaded again.
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// コントロールパラメータテキストボックスの「貼り付け」メニュー押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnContextMenuPaste(object sender, RoutedEventArgs args)
        {
            xControlParameterValueTextBox.Paste();
        }

        /// <summary>
        /// コントロールパラメータテキストボックスの「コピー」メニュー押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnContextMenuCopy(object sender, RoutedEventArgs args)
        {
            xControlParameterValueTextBox.Copy();
        }

        /// <summary>
        /// コントロールパラメータテキストボックスの「切り取り」メニュー押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnContextMenuCut(object sender, RoutedEventArgs args)
        {
            xControlParameterValueTextBox.Cut();
        }

        /// <summary>
        /// コントロールパラメータテキストボックスの「すべて選択」メニュー押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnContextMenuSelectAll(object sender, RoutedEventArgs args)
        {
            xControlParameterValueTextBox.SelectAll();
        }

        /// <summary>
        /// コントロールパラメータテキストボックスの「テキストを消去」メニュー押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnContextMenuClear(object sender, RoutedEventArgs args)
        {
            xControlParameterValueTextBox.Clear();
        }

        /// <summary>
        /// コントロールパラメータテキストボックスのコンテキストメニューを開いたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Opening the menu takes keyboard focus from the box; with this flag off, that focus
            // loss is skipped instead of committing the text.
            hideWhenLostFocus = false;
        }

        /// <summary>
        /// コントロールパラメータテキストボックスのコンテキストメニューを閉じたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Re-arms committing on focus loss once the menu is gone.
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// コントロールパラメータを示すテキストボックスがフォーカスを得たときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        private void OnTextBoxGotFocus(object sender)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            if (DataContext is MusicalEditorViewModel viewModel)
            {
                // Records the part being edited; OnTextBoxLostKeyboardFocus commits only if this
                // is set.
                textBoxEditingTargetPart = viewModel.ActivePart;
            }

            // Selecting all is queued on the dispatcher so it runs after the focus change has
            // finished, letting the whole value be replaced by typing.
            _ = Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                textBox.SelectAll();
            });
        }

        /// <summary>
        /// コントロールパラメータを示すテキストボックスがキーボードフォーカスを失ったときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            // When the flag is off, this focus loss came from the context menu opening; it is
            // skipped once and the flag is restored in the else branch.
            if (hideWhenLostFocus)
            {
                // A sender that is not a RegexTextBox has no cancel or key state to read, so the
                // value shown is just refreshed from the model.
                if (sender is not RegexTextBox textBox)
                {
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    return;
                }

                // A cancelled edit is not applied; the box is rewritten with the model's current
                // value.
                if (textBox.IsCancelled)
                {
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                }
                else if (textBoxEditingTargetPart is not null)
                {
                    // Commits the text, then clears the captured part so a following
                    // ActivePartChanged does not commit the same text again.
                    SetControlParameterValue(textBox.Text);
                    textBoxEditingTargetPart = null;
                }

                // When the box was left by a key press, focus moves to the piano roll rather than
                // to the next control.
                if (textBox.IsLostFocusByKeydown)
                {
                    PianorollView?.Focus();
                }
            }
            else
            {
                hideWhenLostFocus = true;
            }
        }

        /// <summary>
        /// コントロールパラメータを示すテキストボックスがフォーカスを失ったときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        private void OnTextBoxLostFocus(object sender)
        {
            // Covers focus lost by other means than a key: focus goes back to the piano roll
            // unless another TextBox in the main window now has it, so clicking into another input
            // box is not overridden.
            if (sender is RegexTextBox textBox)
            {
                if (!textBox.IsLostFocusByKeydown)
                {
                    if (System.Windows.Input.FocusManager.GetFocusedElement(System.Windows.Application.Current?.MainWindow) is not TextBox)
                    {
                        PianorollView?.Focus();
                    }
                }
            }
        }

        private void OnControlParameterTypeDropDownClosed(object sender, EventArgs e)
        {
            // Returns keyboard focus to the piano roll once a type has been chosen, instead of
            // leaving it on the combo box.
            PianorollView?.Focus();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 指定したコントロールパラメータの値を設定する
        /// </summary>
        /// <param name="valueText">设定值的字符串</param>
        private void SetControlParameterValue(string valueText)
        {
            // Any missing piece (view model, sequence, track parts, box) or empty text aborts the
            // edit, and the box is rewritten with the model's value instead.
            if (DataContext is not MusicalEditorViewModel viewModel ||
                viewModel.VSMSequence is not { } sequence ||
                viewModel.ActiveTrack?.MidiParts is not { } midiParts ||
                xControlParameterValueTextBox is not { } valueTextBox ||
                string.IsNullOrEmpty(valueText))
            {
                UpdateControlParameterIndicatedValue(ControlParameterType);
                return;
            }

            // Bounds depend on the current type and are used only for the clamp below.
            var minValue = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
            var maxValue = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);
            int tmpValue = 0;
            // The "-" shown for an empty selection is taken as 0: the box is set to "0" and
            // tmpValue keeps its initial 0 without going through the clamp.
            if (valueText.Equals(textBoxDisableText, StringComparison.Ordinal))
            {
                // We specify "-" means setting to 0 forcely
                valueTextBox.Text = 0.ToString(CultureInfo.InvariantCulture);
                xControlParameterValueTextBox.InvalidateVisual();
            }
            else 
            {
                // Text that is not an integer cancels the edit and restores the shown value.
                if (!int.TryParse(valueText, out tmpValue))
                {
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    return;
                }
                // Clamps into [minValue, maxValue]; with a range of 0 to 127, "200" becomes 127
                // and "-5" becomes 0, and the box is rewritten to show the value actually applied.
                tmpValue = (tmpValue < minValue) ? minValue : ((maxValue < tmpValue) ? maxValue : tmpValue);
                valueTextBox.Text = tmpValue.ToString(CultureInfo.InvariantCulture);
            }

            using Transaction transaction = new(sequence);

            // Every write below happens inside the transaction opened just above, which is
            // disposed when the method returns, early returns included.
            switch (ControlParameterType)
            {
                // Velocity and Mouth are stored on the notes themselves, so they use the selected
                // bars rather than controller events.
                case ControlParameterTypeEnum.Velocity:
                case ControlParameterTypeEnum.Mouth:
                    {
                        var bars = viewModel.GetSelectedBars(ControlParameterType);
                        // No selected notes: nothing is changed, though the box already shows the
                        // new text.
                        if (bars is null || bars.Count == 0)
                        {
                            return;
                        }

                        if (ControlParameterType == ControlParameterTypeEnum.Velocity)
                        {
                            foreach (var bar in bars)
                            {
                                // Only notes whose velocity differs are written, so unchanged
                                // notes produce no change.
                                if (bar?.Note is not null && bar.Note.NoteVelocity != tmpValue)
                                {
                                    bar.Note.NoteVelocity = (int)tmpValue;
                                }
                            }
                        }
                        else
                        {
                            foreach (var bar in bars)
                            {
                                if (bar?.Note is not null)
                                {
                                    // The expression is fetched, its Opening changed and written
                                    // back with SetNoteExpression; transaction.Result is
                                    // overwritten on each write, so it holds the result of the
                                    // last note changed.
                                    var exp = bar.Note.GetNoteExpression();
                                    if (exp.Opening != tmpValue)
                                    {
                                        exp.Opening = (int)tmpValue;
                                        transaction.Result = bar.Note.SetNoteExpression(exp);
                                    }
                                }
                            }
                        }
                        break;
                    }
                // All other types are controller events, looked up in every MIDI part of the
                // active track, not only the part captured when editing began.
                default:
                    {
                        foreach (var midiPart in midiParts)
                        {
                            if (midiPart is not null)
                            {
                                // Only the selected controllers of the current type in this part
                                // are changed; a null or empty result skips the part.
                                var controllers = viewModel.GetSelectedMidiController(midiPart, ControlParameterType);
                                if (controllers is not null && controllers.Count > 0)
                                {
                                    VSMControllerType _type = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(ControlParameterType);

                                    // A value of -1 is returned if the setting is not valid.
                                    //   Do not set VSMControllerType to -1. If it is not valid, it is not set.

                                    if (_type != ((VSMControllerType)(-1)))
                                    {
                                        foreach (var controller in controllers)
                                        {
                                            // Controllers already holding the value are left
                                            // untouched.
                                            if (controller is not null && controller.Value != tmpValue)
                                            {
                                                controller.Value = (int)tmpValue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
            };
        }

        /// <summary>
        /// ピッチベンドの入力値の正規表現
        /// </summary>
        private readonly Regex PitchBendControlParameterRegex = new(Design.Sequence.pitchBendControlParameterTextRegexPattern);

        /// <summary>
        /// ピッチベンドセンシビリティの入力値の正規表現
        /// </summary>
        private readonly Regex PitchBendSensControlParameterRegex = new(Design.Sequence.pitchBendSensControlParameterTextRegexPattern);

        /// <summary>
        /// S5Air の入力値の正規表現
        /// </summary>
        private readonly Regex S5AirControlParameterRegex = new(Design.Sequence.controlParameterS5AirTextRegexPattern);

        /// <summary>
        /// パン形式のコントロールパラメータの入力値の正規表現
        /// </summary>
        private readonly Regex ControlParameterPanRegex = new(Design.Sequence.controlParameterPanTextRegexPattern);

        /// <summary>
        /// コントロールパラメータの入力値の正規表現
        /// </summary>
        private readonly Regex ControlParameterRegex = new(Design.Sequence.controlParameterTextRegexPattern);

        /// <summary>
        /// Handles view-model notifications. Each case matches one exact flag value, so a value
        /// made of several flags combined falls to default and does nothing.
        /// </summary>
        private void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            if (DataContext is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.ActivePartChanged:
                    // Commits only when an edit is actually in progress: a part was captured, the
                    // box is enabled and focused, and the edit was not cancelled.
                    if (textBoxEditingTargetPart != null &&
                        IsEnabledControlParameterValueTextBox &&
                        xControlParameterValueTextBox.IsFocused &&
                        !xControlParameterValueTextBox.IsCancelled)
                    {
                        // active part update により text が更新され、編集中の controlParameter が text box を隠して見えるとき
                        SetControlParameterValue(xControlParameterValueTextBox.Text);
                    }
                    // Cleared in every case so that the later focus loss of the box does not write
                    // the old text into the new part.
                    textBoxEditingTargetPart = null;
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    break;
                // These changes may alter the selection or the values, so the box is simply
                // re-read from the model.
                case UpdateViewTypeFlag.SequenceChanged:
                case UpdateViewTypeFlag.ControlParameterSelectionChanged:
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.ControlParameterChanged:
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    break;
                // A new track may be of the other kind (MIDI or MIDI AI), so the type list and
                // possibly the current type are refreshed after the value.
                case UpdateViewTypeFlag.ActiveTrackChanged:
                case UpdateViewTypeFlag.ShowMusicalEditor:
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    if (viewModel.ActiveTrack is { } activeTrack)
                    {
                        UpdateControlParameterComboBox(activeTrack);
                    }
                    break;
                case UpdateViewTypeFlag.DisplayControlParameterChanged:
                    // This notification carries the type to show in addition; that type is used
                    // instead of the view model's current one, and anything else is ignored.
                    if (addition is not ControlParameterTypeEnum type)
                    {
                        break;
                    }
                    UpdateControlParameterIndicatedValue(type);
                    break;
                case UpdateViewTypeFlag.ControlParameterAreaSizeChanged:
                    // Keeps the grid line's height in step with the parameter area; the line does
                    // not draw while ViewHeight is 0.
                    xUIControlParameterHeaderGridLine.ViewHeight = viewModel.ViewHeight;
                    break;
                case UpdateViewTypeFlag.OpenParameterView:
                    UpdateControlParameterIndicatedValue(ControlParameterType);
                    xUIControlParameterHeaderGridLine.ViewHeight = viewModel.ViewHeight;
                    break;
                // These changes do not affect the header's value or type list.
                case UpdateViewTypeFlag.HorizontalZoomed:
                case UpdateViewTypeFlag.VerticalZoomed:
                case UpdateViewTypeFlag.Scrolled:
                case UpdateViewTypeFlag.ModelChanged:
                case UpdateViewTypeFlag.NoteSelectionChanged:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 指定したコントロールパラメータの値を示す値を表示に反映する
        /// </summary>
        /// <param name="type">コントロールパラメータの種類</param>
        public void UpdateControlParameterIndicatedValue(ControlParameterTypeEnum type)
        {
            // Sets the input rules first and then the text, so the box always shows a value that
            // fits the rules of the current type.
            if (DataContext is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            switch (type)
            {
                case ControlParameterTypeEnum.Velocity:
                case ControlParameterTypeEnum.Mouth:
                    {
                        // Velocity and Mouth share the general regex and max length.
                        xControlParameterValueTextBox.Regex = ControlParameterRegex;
                        xControlParameterValueTextBox.MaxLength = Design.Sequence.maxControlParameterTextLength;

                        // No selected note disables the box and shows "-".
                        var bars = viewModel.GetSelectedBars(type);
                        if (bars is null || bars.Count == 0)
                        {
                            IsEnabledControlParameterValueTextBox = false;
                            xControlParameterValueTextBox.Text = textBoxDisableText;
                        }
                        else
                        {
                            IsEnabledControlParameterValueTextBox = true;
                            if (type == ControlParameterTypeEnum.Velocity)
                            {
                                // Shows the first selected note's value even when several notes
                                // with different values are selected; a bar without a note gives a
                                // null text.
                                xControlParameterValueTextBox.Text = bars[0].Note?.NoteVelocity.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                xControlParameterValueTextBox.Text = bars[0].Note?.GetNoteExpression().Opening.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        break;
                    }
                default:
                    {
                        // Without a track and its parts the box is left as it was.
                        if (viewModel.ActiveTrack?.MidiParts is not { } midiParts)
                        {
                            return;
                        }

                        // Each type gets its own regex and max length, matching the kind of value
                        // the type takes.
                        switch (type)
                        {
                            case ControlParameterTypeEnum.PitchBend:
                                xControlParameterValueTextBox.Regex = PitchBendControlParameterRegex;
                                xControlParameterValueTextBox.MaxLength = Design.Sequence.maxPitchBendControlParameterTextLength;
                                break;
                            case ControlParameterTypeEnum.PitchBendSensitivity:
                                xControlParameterValueTextBox.Regex = PitchBendSensControlParameterRegex;
                                xControlParameterValueTextBox.MaxLength = Design.Sequence.maxPitchBendSensControlParameterTextLength;
                                break;
                            case ControlParameterTypeEnum.Exciter:
                            case ControlParameterTypeEnum.Character:
                            case ControlParameterTypeEnum.S5Character:
                                xControlParameterValueTextBox.Regex = ControlParameterPanRegex;
                                xControlParameterValueTextBox.MaxLength = Design.Sequence.maxControlParameterPanTextLength;
                                break;
                            case ControlParameterTypeEnum.S5Air:
                                xControlParameterValueTextBox.Regex = S5AirControlParameterRegex;
                                xControlParameterValueTextBox.MaxLength = Design.Sequence.maxControlParameterS5AirTextLength;
                                break;
                            default:
                                xControlParameterValueTextBox.Regex = ControlParameterRegex;
                                xControlParameterValueTextBox.MaxLength = Design.Sequence.maxControlParameterTextLength;
                                break;
                        }

                        // Gathers selected controllers from every part of the active track; the
                        // first one found sets the text, and an empty result disables the box.
                        var controllerList = new List<WIVSMMidiController>();
                        for (int i = 0; i < midiParts.Count; i++)
                        {
                            controllerList.AddRange(viewModel.GetSelectedMidiController(midiParts[i], type));
                        }

                        if (controllerList.Count == 0)
                        {
                            IsEnabledControlParameterValueTextBox = false;
                            xControlParameterValueTextBox.Text = textBoxDisableText;
                            break;
                        }

                        IsEnabledControlParameterValueTextBox = true;
                        xControlParameterValueTextBox.Text = controllerList[0].Value.ToString(CultureInfo.InvariantCulture);
                        break;
                    }
            };
        }

        /// <summary>
        /// アクティブなトラックに合わせてコントロールパラメータコンボボックスを更新する
        /// </summary>
        /// <param name="track">アクティブなトラック</param>
        private void UpdateControlParameterComboBox(WIVSMMidiTrack? track, bool isInitialize = false)
        {
            // Picks the type list for the track's kind and keeps the current type valid for it.
            // Air and S5Air, and Character and S5Character, are swapped when the track kind
            // changes; otherwise the type is kept if it is in the list or reset to the list's
            // first entry. Example: Velocity on a MIDI AI track is not in the MIDI AI list, so it
            // becomes Dynamics.
            if (track is null)
            {
                return;
            }

            if (DataContext is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            // The mapping cases come first because the general branches below would otherwise
            // reset these types to the default instead of to their counterpart.
            if (track.Type == VSMTrackType.MidiAi && viewModel.ControlParameterType == ControlParameterTypeEnum.Air)
            {
                ControlParameterTypes = MidiAiControlParameterTypes;
                viewModel.ControlParameterType = ControlParameterTypeEnum.S5Air;
            }
            else if (track.Type == VSMTrackType.Midi && viewModel.ControlParameterType == ControlParameterTypeEnum.S5Air)
            {
                ControlParameterTypes = MidiControlParameterTypes;
                viewModel.ControlParameterType = ControlParameterTypeEnum.Air;
            }
            else if (track.Type == VSMTrackType.MidiAi && viewModel.ControlParameterType == ControlParameterTypeEnum.Character)
            {
                ControlParameterTypes = MidiAiControlParameterTypes;
                viewModel.ControlParameterType = ControlParameterTypeEnum.S5Character;
            }
            else if (track.Type == VSMTrackType.Midi && viewModel.ControlParameterType == ControlParameterTypeEnum.S5Character)
            {
                ControlParameterTypes = MidiControlParameterTypes;
                viewModel.ControlParameterType = ControlParameterTypeEnum.Character;
            }
            else if (track.Type == VSMTrackType.MidiAi)
            {
                ControlParameterTypes = MidiAiControlParameterTypes;
                // Contains reads the type from the view model each time, so a type set just before
                // is seen here.
                if (!ControlParameterTypes.Contains(ControlParameterType))
                {
                    viewModel.ControlParameterType = DefaultMidiAiControlParameterType;
                }
            }
            else
            {
                // Any track kind other than MIDI AI gets the MIDI list.
                ControlParameterTypes = MidiControlParameterTypes;
                if (!ControlParameterTypes.Contains(ControlParameterType))
                {
                    viewModel.ControlParameterType = DefaultMidiControlParameterType;
                }
            }

            if (isInitialize) {
                // The item itself is selected, since the track-type lists are not in enum order.
                xControlParameterComboBox.SelectedItem = ControlParameterType;
            }
        }
        #endregion
    }

    /// <summary>
    /// ControlParameterHeaderControl用のGridLineの描画をするControl
    /// </summary>
    public class UIControlParameterHeaderGridLine : Control
    {
        /// <summary>
        /// Brush used for all three marks; assigned once in ParameterHeaderControl's OnLoaded.
        /// </summary>
        public Brush BrushBase { get; set; }
        public double ViewHeight { get; set; }
        /// <summary>
        /// One rectangle reused for all three marks; only Y changes between the draws, so X, Width
        /// and Height stay those of the max mark.
        /// </summary>
        private Rect tmpRect;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Draws nothing until ViewHeight has been set from the view model.
            if (drawingContext is null || ViewHeight == 0)
            {
                return;
            }

            // Max用の目盛り
            tmpRect.X = ActualWidth - ControlParamter.headerMinMaxLineWidth;
            // The max mark sits at a fixed offset from the top, flush with the right edge.
            tmpRect.Y = ControlParamter.maxLineTopOffset;
            tmpRect.Width = ControlParamter.headerMinMaxLineWidth;
            tmpRect.Height = ControlParamter.headerMinMaxLineHeight;
            drawingContext.DrawRectangle(BrushBase, null, tmpRect);

            // Middle用の基準線
            tmpRect.Y = ControlParamter.maxLineTopOffset + ((int)ViewHeight - (ControlParamter.minLineBottomOffset + ControlParamter.maxLineTopOffset)) / 2;
            // The Y set above is midway between the top and bottom marks, using integer division:
            // with ViewHeight 200 and both offsets 10, it is 10 + (200 - 20) / 2 = 100.
            drawingContext.DrawRectangle(BrushBase, null, tmpRect);

            // Min用の目盛り
            tmpRect.Y = ViewHeight - ControlParamter.minLineBottomOffset;
            // The min mark sits at a fixed offset from the bottom of the view height.
            drawingContext.DrawRectangle(BrushBase, null, tmpRect);
        }
    }

    /// <summary>
    /// ControlParameterHeaderControlにあるControlParameterComboBoxのDataTemplateSelectorのクラス
    /// </summary>
    class ParameterComboBoxDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// DataTemplateを振り分ける関数
        /// </summary>
        /// <param name="item">指定できるオブジェクト</param>
        /// <param name="container">DataTemplateに適用される要素</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Inside a combo box the presenter whose templated parent is the ComboBox itself is
            // the selection box, which gets the short template; presenters in the drop-down item
            // containers get the full one.
            var element = container as ContentPresenter;
            if (element is not null)
            {
                if(element.TemplatedParent is not ComboBox) {
                    return element.FindResource("ParameterCombo") as DataTemplate;
                } else {
                    return element.FindResource("ParameterComboShort") as DataTemplate;
                }
            }
            // Returning null for anything that is not a ContentPresenter leaves WPF to use its
            // default template.
            return null;
        }
    }
}
