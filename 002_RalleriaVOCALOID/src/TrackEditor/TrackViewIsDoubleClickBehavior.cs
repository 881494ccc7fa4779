/*
 * Handles a left press on a part in the track view while Mode is IsDoubleClick. A press with Ctrl
 * adds the part to the selection, and a single click selects it alone; both continue in
 * PartMoveWait. A second click releases capture, opens the musical or wave editor for the part,
 * and scrolls that editor. The scroll goes near the clicked position if the editor was already
 * open, or to the part head if it was not.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// IsDoubleClick のときのマウスジェスチャー処理Behavior
    /// </summary>
    public class TrackViewIsDoubleClickBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// アタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// デタッチ
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // モードチェック
            if (Mode != BehaviorMode.IsDoubleClick) { return; }

            // Each view model, the sequence and the target part are fetched once and checked. A
            // missing one ends the handler with Mode unchanged.
            var window = MainWindow;
            if (window == null) { return; }

            var mainVM = MainVM;
            if (mainVM == null) { return; }

            var vm = VM;
            if (vm == null) { return; }

            var musicVM = MusicalEditorVM;
            if (musicVM == null) { return; }

            var waveVM = WaveEditorVM;
            if (waveVM == null) { return; }

            var lane = AssociatedObject;
            if (lane == null) { return; }

            // 選択状態を一時的に通知を止める
            var seq = mainVM.Sequence;
            if (seq == null) { return; }
            var vsmseq = seq.VSMSequence;
            if (vsmseq == null) { return; }

            var part = TargetUIPart?.Part;
            if (part == null) { return; }

            using (new SelectionNotifier(seq)) {
                // With Ctrl, an unselected part is added without clearing other selections, and a
                // selected part is left as it is. If no part is active yet, the foremost selected
                // part, which need not be this one, becomes active, and the editor of its kind
                // scrolls to its head.
                if (IsPressedCtrlKey) {
                    if (!part.IsSelected) {
                        // 非選択の場合は現在の選択にこのパートを追加する(他の選択は解除しない)。
                        seq.SetPreferablePart(part);
                        seq.SelectPart(part, true);

                        if (!seq.HasActivePart) {
                            if (vsmseq.ForemostSelectedPart is { } foremostPart) {
                                seq.SetActivePartAndTrack(foremostPart);
                                if (foremostPart is VSM.WIVSMMidiPart midiPart) {
                                    musicVM.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                                } else if (foremostPart is VSM.WIVSMAudioPart audioPart) {
                                    waveVM.ScrollToPart(audioPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                                }
                            }
                        }
                    }
                    Mode = BehaviorMode.PartMoveWait;
                    return;
                }

                // Taken before the mode changes, so the double-click branch can scroll the editor
                // relative to this X position in the track view.
                var ptDown = e.GetPosition(AssociatedObject);
                // A single click on an unselected part clears all selection, then selects,
                // activates and scrolls to that part. On an already selected part only the mode
                // changes, so an existing multi-selection is kept.
                if (e.ClickCount == 1) {
                    if (!part.IsSelected) {
                        // 非選択の場合は単体選択を行ってパートエディタを表示
                        seq.SelectAllTrackEditorEvents(false);
                        seq.SelectPart(part, true);
                        vm.DoUpdateView(this,
                                                        UpdateViewTypeFlag.AllParameterSelectionChanged,
                                                        null,
                                                        null);
                        seq.SetActivePartAndTrack(part);

                        if (part is Ralleria.VOCALOID.VSM.WIVSMMidiPart midiPart) {
                            musicVM.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                        } else if (part is Ralleria.VOCALOID.VSM.WIVSMAudioPart audioPart) {
                            waveVM.ScrollToPart(audioPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                        }
                    }
                    Mode = BehaviorMode.PartMoveWait;
                } else if (e.ClickCount == 2) {
                    AssociatedObject.ReleaseMouseCapture();
                    // This must be read before ShowLowerZone opens the editor, because
                    // ScrollLowerZone picks its scroll from the state before the double click.
                    var is_editor_shown = window.IsEditorShown;     // false なら画面下部エディタがクローズ状態
                    Mode = BehaviorMode.Idle;

                    // このパートをアクティブ化する
                    ShowLowerZone(part);

                    // 見えている中央の点と近くなるように、画面下部エディタの表示をスクロールさせる。
                    ScrollLowerZone(part, ptDown, is_editor_shown);

                    // Only the double click marks the event handled; single and Ctrl clicks let it
                    // continue.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A MIDI part opens the musical editor only when voice banks exist for its track type: AI
        /// voice banks for MidiAi tracks, regular ones for Midi tracks. Otherwise nothing is shown
        /// or activated for it. An audio part opens the wave editor, and the part is made active
        /// after its zone is shown.
        /// </summary>
        private static void ShowLowerZone(VSM.WIVSMPart part)
        {
            var window = MainWindow;
            if (window == null) { return; }
            var sq = MainVM?.Sequence;
            if (sq == null) { return; }

            if (part is VSM.WIVSMMidiPart) {
                // MIDI パートなら
                var track = part.Parent;
                if (track != null) {
                    var dfm = App.DatabaseManager;
                    if (dfm != null
                        && ((track.Type == VSM.VSMTrackType.MidiAi && 0 < dfm.NumAiVoiceBanks)
                            || (track.Type == VSM.VSMTrackType.Midi && 0 < dfm.NumVoiceBanks)))
                    {
                        window.ShowLowerZone(LowerZoneKindEnum.Musical, true);
                        sq.SetActivePartAndTrack(part);
                        return;
                    }
                }
            }
            if (part is VSM.WIVSMAudioPart) {
                window.ShowLowerZone(LowerZoneKindEnum.Wave, true);
                sq.SetActivePartAndTrack(part);
            }
        }

        /// <summary>
        /// Relies on ShowLowerZone having run first, since ActiveMidiPart or ActiveAudioPart
        /// chooses which editor scrolls. If the editor was already open, the click X is converted
        /// to a tick rounded down and that tick is centred in the view. If the editor was just
        /// opened, the part head is placed exactly at the left edge. When neither part is active,
        /// nothing scrolls.
        /// </summary>
        private static void ScrollLowerZone(VSM.WIVSMPart part, Point ptDown, bool isEditorShown)
        {
            var vm = VM;
            if (vm == null) { return; }
            var musicVM = MusicalEditorVM;
            if (musicVM == null) { return; }
            var waveVM = WaveEditorVM;
            if (waveVM == null) { return; }

            if (vm.ActiveMidiPart != null) {
                if (isEditorShown) {
                    // ダブルクリックで表示した直前の表示開始位置を変更する。
                    var tickView = vm.CalcViewPositionToTick(ptDown.X, QuantizeStrategy.Down);
                    musicVM.ScrollToPart(part, PartScrollType.ViewCenter, tickView);
                } else {
                    musicVM.ScrollToPart(part, PartScrollType.ExactPartHeadLeft, VSM.VSMAbsTick.Zero);
                }

            } else if (vm.ActiveAudioPart != null) {
                if (isEditorShown) {
                    // ダブルクリックで表示した直前の表示開始位置を変更する。
                    var tickView = vm.CalcViewPositionToTick(ptDown.X, QuantizeStrategy.Down);
                    waveVM.ScrollToPart(part, PartScrollType.ViewCenter, tickView);
                } else {
                    waveVM.ScrollToPart(part, PartScrollType.ExactPartHeadLeft, VSM.VSMAbsTick.Zero);
                }
            }
        }
    }
}
