/*
 * Splits an audio part at the clicked position while the track view is in audio-part-divide mode.
 * A left click turns the press point into a tick. If the clicked part is selected, every selected
 * part on every track is divided at that tick in one transaction. If it is not selected, only that
 * part is divided, and only when the tick falls strictly inside it. Once the sequence checks pass,
 * every path returns the behavior to Idle, and a completed click also clears the track-editor
 * selection and refreshes the view.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID;

namespace Ralleria.VOCALOID.TrackEditor
{
    // オーディオパートの分割
    public class TrackViewAudioPartDivideBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// Acts only in AudioPartDivide mode. If the view model or either sequence is missing, it
        /// returns without touching Mode, so the mode stays set for the next click.
        /// </summary>
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.AudioPartDivide)
            {
                return;
            }
            TrackEditorViewModel? vm = VM;
            if (vm == null)
            {
                return;
            }
            WIVSMSequence? vsmSeq = vm.VSMSequence;
            if (vsmSeq == null)
            {
                return;
            }
            Sequence? domainSeq = vm.Sequence;
            if (domainSeq == null)
            {
                return;
            }

            // The notifier spans the rest of the handler, including its early returns, so it is
            // disposed on every exit after this point.
            using (SelectionNotifier alwaysNotify = new SelectionNotifier(domainSeq))
            {
                if (!(TargetTrackControl is AudioTrackControl trackCtrl) || (trackCtrl.Track == null))
                {
                    Mode = BehaviorMode.Idle;
                    return;
                }

                UIAudioPart? uiPart = TargetUIPart as UIAudioPart;
                if (uiPart == null)
                {
                    Mode = BehaviorMode.Idle;
                    return;
                }
                WIVSMAudioPart? selectedAudioPart = uiPart.Part;
                if (selectedAudioPart == null)
                {
                    Mode = BehaviorMode.Idle;
                    return;
                }

                // 分割位置を計算
                Point ptPos = PtDownTrackControlCanvasGrid;
                // One tick's width is added to the press point's X before it is converted with
                // Nearest quantization.
                double xpos = vm.WidthPerTick + ptPos.X;            // マウスカーソルの縦線位置から分割位置を計算する
                VSMAbsTick cursorTick = vm.CalcViewPositionToTick(xpos, QuantizeStrategy.Nearest);

                // The loop stops at the first null track or failed division, and Result is left
                // false in either case.
                if (selectedAudioPart.IsSelected)
                {
                    // 選択状態のパートは同時に分割する
                    using (Transaction transaction = new Transaction(vsmSeq))
                    {
                        UInt64 numTracks = vsmSeq.NumTrack;
                        for (UInt64 i = 0; i < numTracks; ++i)
                        {
                            WIVSMTrack? track = vsmSeq.GetTrack(i);
                            if (track == null)
                            {
                                transaction.Result = false;
                                break;
                            }
                            transaction.Result = WIVSMTrack.DivideSelectedParts(cursorTick, track);
                            if (transaction.Result == false)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // 非選択状態のパートは単体で分割する
                    if (selectedAudioPart.AbsBeginTick.Value < cursorTick.Value)
                    {
                        // Together with the check above, the tick must lie strictly inside the
                        // part. For a part spanning 480 to 1920, a tick of 480 or 1920 does
                        // nothing and opens no transaction, while 960 divides it.
                        if (cursorTick.Value < selectedAudioPart.AbsEndTick.Value)
                        {
                            using (Transaction transaction = new Transaction(vsmSeq))
                            {
                                transaction.Result = WIVSMTrack.DividePart(cursorTick, selectedAudioPart);
                            }
                        }
                    }
                }
                // Mode returns to Idle and the selection is cleared whether or not anything was
                // divided.
                Mode = BehaviorMode.Idle;

                domainSeq.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null!, null!);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }
    }
}
