/*
 * Code-behind for the note inspector panel, which shows the lyric and per-note parameter boxes for
 * the active track and drives Tab focus among them. Once loaded, it subscribes UpdateView to the
 * editor view model. UpdateView routes each notification either to UpdateViews, which picks the
 * panel layout and icon by track type and rebuilds TabTextBoxMovements, or to
 * UpdateLetterPhoneticControl, which fills the lyric, phoneme, lock and language fields from a
 * single selected note. Both refreshes return early unless the main window shows the note
 * inspector in its right zone. OnPreviewKeyDown reads TabTextBoxMovements to move focus around a
 * closed ring of text boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// NoteInspector.xaml の相互作用ロジック
    /// </summary>
    public partial class NoteInspector : UserControl
    {
        /// <summary>
        /// Resolved on every access. It is null when there is no current application, or when the
        /// application's main window is not a MainWindow, which is still the case while the main
        /// window is being built.
        /// </summary>
        private static MainWindow MainWindow { get => Application.Current?.MainWindow as MainWindow; }


        /// <summary>
        /// ビュー種別毎のタブキーを使用したカーソル移動TextBoxを定義した辞書
        /// </summary>
        private readonly Dictionary<TextBox, (TextBox, TextBox)> TabTextBoxMovements = new();


        /// <summary>
        /// Also resolved on every access, through the main window's editor element. Any missing
        /// link in the chain yields null, and each caller below checks for that.
        /// </summary>
        private static MusicalEditorViewModel MusicalEditorVM { get => MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel; }

        /// <summary>
        /// These properties are shortcuts into the nested controls of the effect view. They return
        /// the same TextBox instances as the full paths spelled out in UpdateViews, so either form
        /// works as the same dictionary key.
        /// </summary>
        private TextBox LyricTextBox { get => xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox; }

        private TextBox PhonemeTextBox { get => xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox; }

        private TextBox AttackTextBox { get => xAttackReleaseEffectView.xAttackEffectControl.xParameterSlider.xTextBox; }

        private TextBox ReleaseTextBox { get => xAttackReleaseEffectView.xReleaseEffectControl.xParameterSlider.xTextBox; }

        private TextBox PitchFrontTransTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchFrontTrans.xTextBox; }

        private TextBox PitchFineTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchFine.xTextBox; }

        private TextBox PitchRearTransTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchRearTrans.xTextBox; }

        private TextBox PitchFrontDriftTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchFrontDrift.xTextBox; }

        private TextBox PitchWholeDriftTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchWholeDrift.xTextBox; }

        private TextBox PitchRearDriftTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xPitchRearDrift.xTextBox; }

        private TextBox VibratoRateTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xVibratoRate.xTextBox; }

        private TextBox VibratoDepthTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xVibratoDepth.xTextBox; }

        private TextBox VibratoDurationTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xVibratoDuration.xTextBox; }

        private TextBox VibratoLeadingDepthTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xVibratoLeadingDepth.xTextBox; }

        private TextBox VibratoFollowingDepthTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xVibratoFollowingDepth.xTextBox; }

        private TextBox AmplitudeFrontTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xAmplitudeFront.xTextBox; }

        private TextBox AmplitudeWholeTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xAmplitudeWhole.xTextBox; }

        private TextBox AmplitudeRearTextBox { get => xAttackReleaseEffectView.xAiParameterControl.xAmplitudeRear.xTextBox; }


        /// <summary>
        /// NoteInspector.xamlのパラメータ編集のビュー要素を扱うクラスを初期化します
        /// </summary>
        public NoteInspector()
        {
            // Creates the named child elements; xAttackReleaseEffectView is null until this has
            // run, so the DataContext assignment must follow it. The view model may still be null
            // at this point, and OnLoaded assigns it again.
            InitializeComponent();

            // ビューでデータを扱えるように準備
            xAttackReleaseEffectView.DataContext = MusicalEditorVM;
        }

        /// <summary>
        /// NoteInspectorのビューが読み込まれたあとの処理
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = MusicalEditorVM;
            if (vm is not null)
            {
                // While the main window is being built it is not yet the application's main window,
                // so the view model is handed to the effect view here, before that view loads.
                xAttackReleaseEffectView.DataContext = vm;
                // Refreshes reach this panel only through this subscription. If the view model is
                // still missing at load time, no handler is attached and the inspector stays in
                // its initial state.
                vm.UpdateViewEvent += UpdateView;
            }
        }

        /// <summary>
        /// ノートインスペクタの表示の更新を行う
        /// </summary>
        private void UpdateViews()
        {
            var mw = MainWindow;
            // On this early return, the panel visibilities and TabTextBoxMovements keep whatever
            // the previous visible refresh left, so Tab keeps using that ring.
            if (mw is null || mw.IsRightZoneHidden || mw.RightZoneType != RightZoneTypeEnum.NoteInspector)
            {
                // ノートインスペクタを表示しているとき以外は即終了
                return;
            }

            // ビュー種別毎のタブキーを使用したカーソル移動TextBoxを辞書に登録
            TabTextBoxMovements.Clear();

            // Everything is hidden first, and only the matching track type shows its panels again.
            // The lyric panel is Hidden, which keeps its layout space, while the other two are
            // Collapsed. For a track type with no case below, this state and the empty dictionary
            // remain.
            xAttackReleaseEffectView.xLyricStackPanel.Visibility = Visibility.Hidden;
            xAttackReleaseEffectView.xAttackReleaseEffectStackPanel.Visibility = Visibility.Collapsed;
            xAttackReleaseEffectView.xAiParameterStackPanel.Visibility = Visibility.Collapsed;

            // ビジネスロジック層にデータがない場合は即終了
            var track = MusicalEditorVM?.ActiveTrack;
            // With no active track the dictionary stays empty. The Tab handler then finds no
            // target but still marks the key handled, so focus does not move.
            if (track is null)
            {
                return;
            }
            switch(track!.Type)
            {
                // For AI tracks, each entry maps a text box to its (previous, next) pair. Together
                // they form one closed ring of 16 boxes: lyric, phoneme, pitch front/fine/rear
                // trans, pitch front/whole/rear drift, vibrato
                // rate/depth/duration/leading/following depth, amplitude front/whole/rear, and
                // back to lyric.
                case VSMTrackType.MidiAi:
                    // ノートインスペクタでのAITrack向けレイアウト変更
                    xAttackReleaseEffectView.xLyricStackPanel.Visibility = Visibility.Visible;
                    // The attack/release panel stays collapsed, and its boxes are not part of the
                    // AI ring.
                    xAttackReleaseEffectView.xAttackReleaseEffectStackPanel.Visibility = Visibility.Collapsed;
                    xAttackReleaseEffectView.xAiParameterStackPanel.Visibility = Visibility.Visible;

                    // AIアイコンビューの描画
                    xNoteHeaderControlIconViewbox.Child = this.xNoteInspectorTitle.FindResource("TrackKindIconAI") as Viewbox;
                    
                    // アイコン左側部分
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox,
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeRear.xTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox
                        )
                    );
                    // Dictionary.Add throws on a key that is already present, so each box may
                    // appear as a key only once per case. The Clear at the top is what allows the
                    // dictionary to be rebuilt on every refresh.
                    TabTextBoxMovements.Add(
                        PhonemeTextBox,
                        (
                            // 左部分
                            LyricTextBox,
                            // 右部分
                            PitchFrontTransTextBox
                        )
                    );

                    // アイコン右側部分
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchFrontTrans.xTextBox, 
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            xAttackReleaseEffectView.xAiParameterControl.xPitchFine.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchFine.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchFrontTrans.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchRearTrans.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchRearTrans.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchFine.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchFrontDrift.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchFrontDrift.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchRearTrans.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchWholeDrift.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchWholeDrift.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchFrontDrift.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchRearDrift.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xPitchRearDrift.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchWholeDrift.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoRate.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xVibratoRate.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xPitchRearDrift.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoDepth.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xVibratoDepth.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoRate.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoDuration.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xVibratoDuration.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoDepth.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoLeadingDepth.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xVibratoLeadingDepth.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoDuration.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoFollowingDepth.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xVibratoFollowingDepth.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoLeadingDepth.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeFront.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xAmplitudeFront.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xVibratoFollowingDepth.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeWhole.xTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xAmplitudeWhole.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeFront.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeRear.xTextBox
                        )
                    );
                    // Closes the ring: the last amplitude box leads forward to the lyric box,
                    // matching the lyric entry's backward link to it.
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xAiParameterControl.xAmplitudeRear.xTextBox,
                        (
                            // 左部分
                            xAttackReleaseEffectView.xAiParameterControl.xAmplitudeWhole.xTextBox,
                            // 右部分
                            xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox
                        )
                    );
                    break;
                // Conventional MIDI tracks use a four-box ring: lyric, phoneme, attack, release,
                // then back to lyric.
                case VSMTrackType.Midi:
                    // ノートインスペクタでのV3Track向けレイアウト変更
                    xAttackReleaseEffectView.xLyricStackPanel.Visibility = Visibility.Visible;
                    xAttackReleaseEffectView.xAttackReleaseEffectStackPanel.Visibility = Visibility.Visible;
                    // The AI parameter panel is collapsed here and none of its boxes are linked,
                    // so Tab never reaches them on this track type.
                    xAttackReleaseEffectView.xAiParameterStackPanel.Visibility = Visibility.Collapsed;

                    // アイコンビューの描画
                    xNoteHeaderControlIconViewbox.Child = this.xNoteInspectorTitle.FindResource("TrackKindIconV") as Viewbox;

                    // アイコン左側部分
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox,
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            xAttackReleaseEffectView.xReleaseEffectControl.xParameterSlider.xTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox
                        )
                    );

                    // アイコン右側部分
                    TabTextBoxMovements.Add(
                        xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox, 
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            AttackTextBox
                        )
                    );
                    TabTextBoxMovements.Add(
                        AttackTextBox,
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            ReleaseTextBox
                        )
                    );
                    // Release leads forward to the lyric box, which closes the four-box ring.
                    TabTextBoxMovements.Add(
                        ReleaseTextBox,
                        (
                            // 左部分(逆順Shiftの場合に遷移する要素)
                            AttackTextBox, 
                            // 右部分(順序通りの場合に遷移する要素)
                            xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox
                        )
                    );
                    break;
            }
        }

        /// <summary>
        /// 歌詞入力、発音記号入力のビューの表示の更新を行う
        /// </summary>
        private void UpdateLetterPhoneticControl()
        {
            // Same visibility guard as UpdateViews; while the inspector is not shown, the fields
            // keep their last values.
            var mw = MainWindow;
            if (mw is null || mw.IsRightZoneHidden || mw.RightZoneType != RightZoneTypeEnum.NoteInspector)
            {
                // ノートインスペクタを表示しているとき以外は即終了
                return;
            }
            // ビジネスロジック層にデータがない場合は即終了
            var track = MusicalEditorVM?.ActiveTrack;
            if (track is null)
            {
                return;
            }

            // 歌詞入力、発音記号入力のビューの表示の更新を行う
            var selectedNotes = track!.SelectedNotes;
            // The fields are filled only when exactly one note is selected. With none, or for
            // example two, selected notes, control falls through to the clearing block below.
            if (selectedNotes.Count == 1)
            {
                //歌詞入力、発音記号入力への入力を許可
                var target = selectedNotes.FirstOrDefault();
                // A null first element also falls through and clears the fields.
                if (target is not null)
                {
                    // Enabling the container makes the lyric and phoneme boxes report enabled
                    // again, so the Tab handler can land on them.
                    xAttackReleaseEffectView.xLetterPhoneticControl.IsEnabled = true;
                    xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox.SetText(target.Lyric);
                    xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox.SetText(target.Phonemes);
                    xAttackReleaseEffectView.xLetterPhoneticControl.xLockButton.IsChecked = target.IsProtected;
                    xAttackReleaseEffectView.xLetterPhoneticControl.xLockButton.IsEnabled = true;
                    // The label shows the abbreviation that LanguageManager returns for the note's
                    // language ID.
                    xAttackReleaseEffectView.xLetterPhoneticControl.xLanguageLabel.Content = LanguageManager.GetLanguageAbbreviation(target.LangID);
                    // Returning here skips the clearing block below.
                    return;
                }
            }

            // 歌詞入力、発音記号入力への入力を拒否
            xAttackReleaseEffectView.xLetterPhoneticControl.IsEnabled = false;
            // The container was just disabled, so WPF also reports its child text boxes as
            // disabled, and the Tab handler skips them.
            xAttackReleaseEffectView.xLetterPhoneticControl.xLetterTextBox.SetText(string.Empty);
            xAttackReleaseEffectView.xLetterPhoneticControl.xPhoneticSymbolTextBox.SetText(string.Empty);
            xAttackReleaseEffectView.xLetterPhoneticControl.xLockButton.IsChecked = false;
            xAttackReleaseEffectView.xLetterPhoneticControl.xLockButton.IsEnabled = false;
            xAttackReleaseEffectView.xLetterPhoneticControl.xLanguageLabel.Content = string.Empty;
        }

        /// <summary>
        /// ビュー更新のイベント
        /// </summary>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Flags are compared by equality, not by bit tests. Only these exact single values
            // trigger a refresh; any other value, including a combination of several flags, is
            // ignored.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            else if (typeFlags == UpdateViewTypeFlag.ActiveTrackChanged ||
                     typeFlags == UpdateViewTypeFlag.RefreshNoteInspector)
            {
                // The layout is updated first, so the fields are filled with the panels already
                // set for the current track type.
                UpdateViews();
                UpdateLetterPhoneticControl();
            }
            else if (typeFlags == UpdateViewTypeFlag.NoteChanged)
            {
                // A note change refreshes only the lyric fields, and the layout and the Tab ring
                // are kept.
                UpdateLetterPhoneticControl();
            }
        }

        /// <summary>
        /// Tabキー押下時の挙動変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // フォーカスのあたったTextBoxコントロールを取得
            if (e.OriginalSource is not TextBox focusedTextBox)
            {
                // Keys whose original source is not a TextBox keep WPF's default handling. A
                // focused text box that is not in the dictionary also yields no move below.
                return;
            }

            // 左右遷移する制御要素を割り出す
            Func<TextBox, TextBox> leftMove = (target) =>
            {
                // Item1 is the previous box in the ring. An unregistered box yields null, which
                // ends the walk.
                if (TabTextBoxMovements.TryGetValue(target, out var locate))
                {
                    return locate.Item1;
                }
                else
                {
                    return null;
                }
            };

            Func<TextBox, TextBox> rightMove = (target) =>
            {
                // Item2 is the next box in the ring, with the same null result for an unregistered
                // box.
                if (TabTextBoxMovements.TryGetValue(target, out var locate))
                {
                    return locate.Item2;
                }
                else
                {
                    return null;
                }
            };

            // TABキーが押されたら処理する
            if (e.Key == Key.Tab)
            {
                // Modifiers must match exactly, so Tab with Ctrl or Alt held is left to default
                // handling.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {

                    // フォーカスのあたっているコントロールから、左回りに見ていく
                    var targeted = rightMove(focusedTextBox);
                    // Walks forward from the focused box until it finds an enabled box. For
                    // example, on an AI track, if focus is on the phoneme box and pitch front
                    // trans is disabled, the walk skips it and focuses pitch fine. If the walk
                    // comes back to the starting box, or reaches null, nothing is focused. Handled
                    // is set afterwards in every case, so default Tab navigation never runs.
                    while (targeted is not null)
                    {
                        // A reference comparison against the starting box; reaching it means every
                        // other box in the ring is disabled.
                        if (focusedTextBox == targeted)
                        {
                            // 一周したら終了
                            targeted = null;
                        }
                        else if (!targeted.IsEnabled)
                        {
                            // IsEnabled == falseならスキップ
                            targeted = rightMove(targeted);
                        }
                        else
                        {
                            targeted.Focus();
                            // Selecting the whole text lets typing replace the current value.
                            targeted.SelectAll();
                            break;
                        }
                    };
                    
                    // Windows標準のフォーカス移動動作をキャンセル
                    e.Handled = true;
                }
                else if(Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // フォーカスのあたっているコントロールから、右回りに見ていく
                    var targeted = leftMove(focusedTextBox);
                    // Shift+Tab walks the same ring backward through Item1, with the same skipping
                    // and stop rules.
                    while (targeted is not null)
                    {
                        // Object.Equals on a TextBox compares references, so this is the same
                        // check as in the forward walk.
                        if (((object)focusedTextBox).Equals(targeted))
                        {
                            // 一周したら終了
                            targeted = null;
                        }
                        else if (!targeted.IsEnabled)
                        {
                            // IsEnabled == falseならスキップ
                            targeted = leftMove(targeted);
                        }
                        else
                        {
                            targeted.Focus();
                            targeted.SelectAll();
                            break;
                        }
                    };

                    // Windows標準のフォーカス移動動作をキャンセル
                    e.Handled = true;
                }
            }
        }
    }
}
