/*
 * Drives the piano roll's emotion layer while Mode is Idle. Mouse moves hit-test emotion objects
 * to set the cursor and the highlight rectangle. A left-button press captures the mouse. On an
 * emotion object, the press sets up a drag: it fills SearchResults, DragArgs and MouseDownPoint
 * and switches Mode to Edit, after which this class's mouse handlers return early and
 * EmotionEditBehavior's handlers read those same names. A press that misses a note changes the
 * active part instead, and a release while still Idle gives up the capture.
 */
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 感情付け未編集モードの振る舞いクラス
    /// </summary>
    public class EmotionIdleBehavior : EmotionIdleBehaviorBase
    {
        /// <summary>
        /// 入力イベントハンドラを登録。
        /// <para>相手オブジェクトがAttachされる際に呼ばれます。</para>
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.KeyDown += this.OnKeyDown;
            this.AssociatedObject.MouseLeave += this.OnMouseLeave;

            this.InvokeMouseMove();
        }

        /// <summary>
        /// 入力イベントハンドラを解除。
        /// <para>相手オブジェクトがDetachされる際に呼ばれます。</para>
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Unhooks all five handlers registered in OnAttached.
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.KeyDown -= this.OnKeyDown;
            this.AssociatedObject.MouseLeave -= this.OnMouseLeave;
        }

        /// <summary>
        /// マウスが動いた時、指し示しているオブジェクトに応じて、リサイズが可能かをカーソルで表現する。
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.Idle)
            {
                return;
            }
            if (MusicalEditorVM is null)
            {
                return;
            }

            var pos = e.GetPosition(this.AssociatedObject);
            // Repeats the hit test at every move. The result drives both the cursor and the
            // highlight rectangle.
            SearchResults = this.AssociatedObject.SearchEmotionObject(pos);

            if (SearchResults.TargetNote is null)
            {
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.HideEmotionHitRectangle();
                return;
            }


            // A resizable hit gets the horizontal-resize cursor, except ReleaseHmmWeight, which
            // keeps the arrow.
            if (SearchResults.CanResize && SearchResults.HitObjectType != PianorollView.HitObjectTypeEnum.ReleaseHmmWeight)
            {
                this.AssociatedObject.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.AssociatedObject.Cursor = Cursors.Arrow;
            }
            this.AssociatedObject.UpdateEmotionHitRectangle(SearchResults);
        }

        /// <summary>
        /// マウス左ボタンが押された。
        /// 感情付けのオブジェクトがクリックされていた場合、編集モードに移行し、
        /// クリックされていなかった場合、アクティブパートを切り替える。
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.Idle)
            {
                return;
            }

            var vm = MusicalEditorVM;
            // Without both sequences the press is ignored, and the mouse is not captured.
            if (vm is not { Sequence: { } seq, VSMSequence: { } vsmSeq })
            {
                return;
            }

            // Everything below needs capture. If capture fails, only CanResize is cleared and Mode
            // stays Idle.
            if (this.AssociatedObject.CaptureMouse())
            {
                var clickedPos = e.GetPosition(this.AssociatedObject);
                SearchResults = this.AssociatedObject.SearchEmotionObject(clickedPos);

                // A press that misses a note switches the active part at the click point inside a
                // SelectionNotifier scope. Capture stays held until the Idle release handler gives
                // it up.
                if (SearchResults.TargetNote is not { Note: { } note })
                {
                    using (new SelectionNotifier(seq))
                    {
                        vm.ChangeActivePart(clickedPos);
                    }

                    return;
                }

                // The clicked tick is unquantized, like every tick the edit handler computes.
                var clickedTick = vm.CalcViewPositionToTick(clickedPos.X, QuantizeStrategy.None);

                switch (SearchResults.HitObjectType)
                {
                    case PianorollView.HitObjectTypeEnum.Velocity:
                        {
                            // Rebuilds the same attack window as the release handler, so the drag
                            // range matches the velocity it will compute.
                            double clickedMoment = vsmSeq.GetTimeFromTick(clickedTick);
                            double endTiming = vsmSeq.GetTimeFromTick(note.AbsPosTick);

                            const double AttackMilliSec = 320;
                            double attackSec = TimeTool.SecFromMsec(AttackMilliSec);
                            const double ScoreTailMilliSec = 30;

                            // 音の立ち上がり時間を補正する
                            if (note.NoteVelocity < 64)
                            {
                                // Here any ratio below 1 shrinks the window, including a zero or
                                // negative ratio when the click is at or after the note start.
                                double ratio = (endTiming - clickedMoment) / (attackSec * (64 - note.NoteVelocity) / 64);
                                if (ratio < 1)
                                {
                                    attackSec *= ratio;
                                }
                            }

                            double attackStartSec = endTiming - attackSec;
                            double attackEndSec = endTiming - TimeTool.SecFromMsec(ScoreTailMilliSec);

                            var attackStartTick = vsmSeq.GetTickFromTime(attackStartSec);
                            var attackEndTick = vsmSeq.GetTickFromTime(attackEndSec);
                            // Raises the end to the start so the horizontal range is never
                            // inverted.
                            if (attackEndTick < attackStartTick)
                            {
                                attackEndTick = attackStartTick;
                            }

                            // The first argument is the X of the clicked tick. The fourth and
                            // fifth are the horizontal limits that the edit handler reads as MinX
                            // and MaxX, here the attack window's edges in view coordinates.
                            DragArgs = new(
                                vm.CalcTickToViewPosition(clickedTick), clickedPos.Y, true, vm.CalcTickToViewPosition(attackStartTick), vm.CalcTickToViewPosition(attackEndTick),
                                0, 0, PianorollView.EmotionPadTypeEnum.None, 0, 0);
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.HmmWeightDuration:
                        {
                            var positions = note.GetPhonemePositions();
                            // With no phonemes no drag starts: Mode stays Idle and the capture is
                            // released on button up.
                            if (positions.Count == 0)
                            {
                                return;
                            }
                            var tick = note.AbsPosTick + (long)positions[^1];

                            // Bounds the duration handle between the note start and its last
                            // phoneme position.
                            DragArgs = new(0, clickedPos.Y, true,
                                vm.CalcTickToViewPosition(note.AbsPosTick), vm.CalcTickToViewPosition(tick),
                                0, 0, PianorollView.EmotionPadTypeEnum.None, 0, 0);
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackHmmWeight:
                    case PianorollView.HitObjectTypeEnum.ReleaseHmmWeight:
                        // A vertical pad from 0 to 127 that starts at the note's current preceding
                        // or following weight. The clicked tick goes in the first slot.
                        DragArgs = new(clickedTick.Value, clickedPos.Y, false, 0, 0, 0, 127, PianorollView.EmotionPadTypeEnum.Two,
                            0, (double)(SearchResults.HitObjectType == PianorollView.HitObjectTypeEnum.AttackHmmWeight
                                ? note.PreHmmWeight
                                : note.PostHmmWeight));
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmSpeed:
                        {
                            // The range runs from the note start to its midpoint, the same region
                            // the edit handler uses for the speed percentage.
                            DragArgs = new(
                                0, clickedPos.Y, false,
                                vm.CalcTickToViewPosition(note.AbsPosTick), vm.CalcTickToViewPosition(note.AbsPosTick + (note.DurationTick.Value / 2)),
                                0, 0, PianorollView.EmotionPadTypeEnum.None, 0, 0);
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmSpeed:
                    case PianorollView.HitObjectTypeEnum.VibratoLength:
                        {
                            var positions = note.GetPhonemePositions();
                            if (positions.Count == 0)
                            {
                                return;
                            }
                            var tick = note.AbsPosTick + (long)positions[^1];

                            // Both hit types share the range from the note midpoint to its last
                            // phoneme position.
                            DragArgs = new(
                                0, clickedPos.Y, false,
                                vm.CalcTickToViewPosition(note.AbsPosTick + (note.DurationTick.Value / 2)), vm.CalcTickToViewPosition(tick),
                                0, 0, PianorollView.EmotionPadTypeEnum.None, 0, 0);
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor:
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmTopFactor:
                        {
                            double value = 0;
                            WIVSMDvqm? dvqm = null;
                            if (SearchResults.HitObjectType == PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor &&
                                (dvqm = note.GetDvqm(isAttack: true)) is not null)
                            {
                                // The pad works in tenths, 0 to 20, matching the division by 10 on
                                // release. If the matching DVQM does not exist, it starts at 0.
                                value = dvqm.TopFactor * 10;
                            }
                            else if (SearchResults.HitObjectType == PianorollView.HitObjectTypeEnum.ReleaseDvqmTopFactor &&
                                (dvqm = note.GetDvqm(isAttack: false)) is not null)
                            {
                                value = dvqm.TopFactor * 10;
                            }

                            // A vertical pad from 0 to 20 that starts at the current top factor in
                            // tenths.
                            DragArgs = new(
                                clickedTick.Value, clickedPos.Y, false, 0, 0, 0, 20, PianorollView.EmotionPadTypeEnum.Two,
                                0, (double)value);
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.Vibrato:
                        // A two-axis pad: X runs over the note's rate range and Y over its depth
                        // range, starting at the current rate and depth.
                        DragArgs = new(
                            clickedTick.Value, clickedPos.Y, false,
                            note.GetMinVibratoEventValue(VSMVibratoEventType.Rate), note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate),
                            note.GetMinVibratoEventValue(VSMVibratoEventType.Depth), note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth), PianorollView.EmotionPadTypeEnum.All,
                            note.VibratoRate, note.VibratoDepth);
                        break;
                    default:
                        // Other hit types start no drag, so the capture taken above is released at
                        // once.
                        this.Mode = BehaviorMode.Idle;
                        this.AssociatedObject.Cursor = null;
                        this.AssociatedObject.ReleaseMouseCapture();
                        return;
                }

                // From here on EmotionEditBehavior's handlers act. MouseDownPoint keeps the press
                // position as the velocity drag's origin.
                this.AssociatedObject.BeginEmotionController(SearchResults.HitObjectType, clickedPos, DragArgs);
                this.AssociatedObject.Cursor = Cursors.Hand;
                this.Mode = BehaviorMode.Edit;
                MouseDownPoint = clickedPos;

                // CanResize true marks a press whose capture succeeded.
                SearchResults = SearchResults with
                {
                    CanResize = true,
                };
            }
            else
            {
                SearchResults = SearchResults with
                {
                    CanResize = false,
                };
            }
        }

        /// <summary>
        /// マウス左ボタンが離された。
        /// 感情付けの調整を終了する。
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.Idle)
            {
                return;
            }

            // Reached only when a press did not enter Edit. It ends the controller and gives up
            // the capture taken at press time.
            this.AssociatedObject.EndEmotionController(SearchResults.HitObjectType);
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// キーが押された時にマウスキャプチャ中の場合、キー入力を処理済みにし、Escキーなら処理を中止する。
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While captured, every key is marked handled. Escape releases capture, and during a
            // drag EmotionEditBehavior's LostMouseCapture handler then ends it without writing.
            if (this.AssociatedObject.IsMouseCaptured)
            {
                // マウスキャプチャ中だったので、Escキーで処理を中止する。
                if (e.Key == Key.Escape)
                {
                    this.AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// マウスがビューを離れた際の処理
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.Idle)
            {
                return;
            }
            // Hides the rectangle only in Idle, so a drag in progress keeps its highlight.
            this.AssociatedObject.HideEmotionHitRectangle();
        }
    }
}
