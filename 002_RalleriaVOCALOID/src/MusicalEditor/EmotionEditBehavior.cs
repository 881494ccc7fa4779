/*
 * Finishes an emotion-parameter drag on the piano roll. While Mode is Edit, mouse moves redraw the
 * on-screen controller, and releasing the left button writes one note parameter inside a
 * Transaction. The release handler reads SearchResults, DragArgs and MouseDownPoint, which the
 * press in EmotionIdleBehavior fills, and chooses the edit by SearchResults.HitObjectType. Every
 * exit from the release handler, whether it succeeds or not, runs Finish. Finish ends the
 * controller, sets Mode back to Idle, clears the cursor and releases mouse capture. Losing capture
 * instead ends the drag without writing any note data.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 感情付け編集モードの振る舞いクラス
    /// </summary>
    public class EmotionEditBehavior : EmotionBehaviorBase
    {
        /// <summary>
        /// 入力イベントハンドラを登録。
        /// <para>相手オブジェクトがAttachされる際に呼ばれます。</para>
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Only move, release and capture loss are hooked here. The drag starts when
            // EmotionIdleBehavior's press handler sets Mode to Edit.
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        /// <summary>
        /// 入力イベントハンドラを解除。
        /// <para>相手オブジェクトがDetachされる際に呼ばれます。</para>
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Unhooks the same three handlers, so a detached behavior stops reacting to the
            // element's events.
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        /// <summary>
        /// マウスが動いた時の処理
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.Edit)
            {
                return;
            }

            var pos = e.GetPosition(this.AssociatedObject);
            // Only redraws the controller at the pointer position. No note data changes until the
            // button is released.
            this.AssociatedObject.UpdateEmotionController(pos, SearchResults, DragArgs);
        }

        /// <summary>
        /// マウスの左ボタンが離された時の処理
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.Edit)
            {
                return;
            }

            var vm = MusicalEditorVM;
            // With no VSM sequence or no active part there is nothing to write to, so the drag
            // ends with no edit.
            if (vm is not { VSMSequence: { } vsmSeq, ActivePart: not null })
            {
                Finish();
                return;
            }

            var pos = e.GetPosition(this.AssociatedObject);
            // A drag that has no hit note also ends with no change.
            if (SearchResults.TargetNote is not { Note: { } note })
            {
                Finish();
                return;
            }

            // コミットに失敗するとトランザクションは元に戻される
            using (var tx = new Transaction(vm.VSMSequence))
            {
                // Hit types without a case here fall through to Finish and change nothing.
                switch (SearchResults.HitObjectType)
                {
                    case PianorollView.HitObjectTypeEnum.Velocity: // 音の立ち上がりを調整
                        {
                            // The drag distance runs from the X at mouse-down to the X at release.
                            // Both are converted to ticks without quantizing.
                            VSMAbsTick startTick = vm.CalcViewPositionToTick(MouseDownPoint.X, QuantizeStrategy.None);
                            VSMAbsTick endTick = vm.CalcViewPositionToTick(pos.X, QuantizeStrategy.None);

                            double startTime = vsmSeq.GetTimeFromTick(startTick);
                            // endTime is the note's start time, so the attack window ends at the
                            // note start and reaches back before it.
                            double endTime = vsmSeq.GetTimeFromTick(note.AbsPosTick);

                            const double AttackMilliSec = 320;
                            double attackSec = TimeTool.SecFromMsec(AttackMilliSec);
                            const double ScoreTailMilliSec = 30;

                            // 音の立ち上がり時間を補正する
                            if (note.NoteVelocity < WIVSMNote.DefaultVelocity)
                            {
                                // Example: velocity 32 gives a nominal window of 0.32 s × (64 −
                                // 32) / 64 = 0.16 s. If the mouse went down 0.08 s before the
                                // note, ratio is 0.5 and attackSec becomes 0.16 s. A ratio outside
                                // (0, 1) keeps the full 0.32 s.
                                double ratio = (endTime - startTime) / (attackSec * (64 - note.NoteVelocity) / 64);
                                if (0.0 < ratio && ratio < 1.0)
                                {
                                    attackSec *= ratio;
                                }
                            }

                            // The window runs from attackSec before the note start to 30 ms before
                            // it. Both edges are then turned into ticks.
                            double attackStartSec = endTime - attackSec;
                            double attackEndSec = endTime - TimeTool.SecFromMsec(ScoreTailMilliSec);

                            VSMAbsTick attackStartTick = vsmSeq.GetTickFromTime(attackStartSec);
                            VSMAbsTick attackEndTick = vsmSeq.GetTickFromTime(attackEndSec);

                            // Adds MaxVelocity scaled by the dragged ticks over the window length
                            // in ticks. Dragging right across the whole window adds MaxVelocity,
                            // and dragging left subtracts. An empty or inverted window gives
                            // DefaultVelocity instead.
                            int val = attackStartTick < attackEndTick
                                ? (int)(note.NoteVelocity
                                + WIVSMNote.MaxVelocity * (endTick - startTick).Value / (int)(long)(attackEndTick - attackStartTick))
                                : WIVSMNote.DefaultVelocity;

                            // Clamps the result to [MinVelocity, MaxVelocity].
                            val = val < WIVSMNote.MinVelocity ? WIVSMNote.MinVelocity :
                                WIVSMNote.MaxVelocity < val ? WIVSMNote.MaxVelocity : val;

                            // The note is assigned only when the value actually changes.
                            if (val != note.NoteVelocity)
                            {
                                note.NoteVelocity = val;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.HmmWeightDuration: // 長さを調整
                        {
                            // Emotion調整ポイントとバー線の表示位置を合わせます。
                            var posX = pos.X;
                            // Clamps to the MinX..MaxX range that the press handler set, from the
                            // note start to its last phoneme position. Rounding to a whole pixel
                            // keeps the stored tick matching where the bar line is drawn.
                            posX = posX < DragArgs.MinX ? DragArgs.MinX :
                                DragArgs.MaxX < posX ? DragArgs.MaxX : posX;
                            posX = System.Math.Round(posX, MidpointRounding.AwayFromZero);

                            // setTick is measured from the note start and clamped to [0,
                            // DurationTick].
                            var setTick = vm.CalcViewPositionToTick(posX, QuantizeStrategy.None) - note.AbsPosTick;
                            setTick = setTick < VSMRelTick.Zero ? VSMRelTick.Zero :
                                note.DurationTick < setTick ? note.DurationTick : setTick;
                            // The setter is called only when the value changed. A false return
                            // aborts the edit.
                            if (setTick != (long)note.HmmWeightDuration && note.SetHmmWeightDuration(setTick) == false)
                            {
                                // Error shows the message and runs Finish. tx.Result is then set
                                // to false before the return leaves the using block and disposes
                                // the transaction.
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackHmmWeight: // 上向きの伸縮:ユーザー設定(前子音)を調整
                        {
                            // Pad Y becomes the preceding-consonant weight. The following weight
                            // is passed back unchanged.
                            var err = this.AssociatedObject.CalcTwoDirectionsPadLogicalY(pos.Y);
                            if (note.SetHmmWeight(err, note.PostHmmWeight) == false)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.ReleaseHmmWeight: // 下向きの伸縮:ユーザー設定(後子音)を調整
                        {
                            var err = this.AssociatedObject.CalcTwoDirectionsPadLogicalY(pos.Y);
                            // Pad Y becomes the following-consonant weight. The preceding weight
                            // is kept.
                            if (note.SetHmmWeight(note.PreHmmWeight, err) == false)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmSpeed: // 音の立ち上がりパラメータを調整
                        {
                            VSMAbsTick clickTick = vm.CalcViewPositionToTick(pos.X, QuantizeStrategy.None);

                            // The attack region runs from the note start to the midpoint of its
                            // duration, the same range the press handler gave the drag.
                            var attackStartTick = note.AbsPosTick.Value;
                            var attackDurationTick = note.DurationTick.Value / 2;
                            var attackEndTick = attackStartTick + attackDurationTick;

                            clickTick = (VSMAbsTick)System.Math.Clamp(clickTick.Value, attackStartTick, attackEndTick);

                            // Gives the percentage of the way through the region. Example: a note
                            // at tick 1000 with duration 480 spans 1000–1240, and a click at 1120
                            // gives 120 × 100 / 240 = 50.
                            var err = (int)((clickTick.Value - attackStartTick) * 100L / (attackEndTick - attackStartTick));

                            var dvqm = note.GetDvqm(isAttack: true);
                            // Nothing happens when the note has no attack DVQM or when the speed
                            // is unchanged.
                            if (dvqm is not null && err != dvqm.Speed && dvqm.SetSpeed(err) == false)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmSpeed: // 余韻パラメータを調整
                        {
                            VSMAbsTick clickTick = vm.CalcViewPositionToTick(pos.X, QuantizeStrategy.None);

                            // The release region runs from the note midpoint to the note start
                            // plus its last phoneme position.
                            var releaseStartTick = note.AbsPosTick.Value + (note.DurationTick.Value / 2);

                            var positions = note.GetPhonemePositions();
                            // With no phoneme positions there is no region end, so this counts as
                            // an error and the edit is rolled back.
                            if (positions.Count == 0) { Error(); tx.Result = false; return; }
                            var releaseEndTick = note.AbsPosTick.Value + positions[^1];
                            clickTick = (VSMAbsTick)System.Math.Clamp(clickTick.Value, releaseStartTick, releaseEndTick);

                            // Counts backward from the region end: a click at the end gives 0 and
                            // a click at the midpoint gives 100. Example: for region 1240–1400, a
                            // click at 1360 gives 40 × 100 / 160 = 25.
                            var err = (int)(long)((releaseEndTick - clickTick) * 100L / (releaseEndTick - releaseStartTick));

                            var dvqm = note.GetDvqm(isAttack: false);
                            if (dvqm is not null && err != dvqm.Speed && dvqm.SetSpeed(err) == false)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.VibratoLength: // ビブラート区間を調整
                        {
                            VSMAbsTick clickTick = vm.CalcViewPositionToTick(pos.X, QuantizeStrategy.None);

                            var vibStartTick = note.AbsPosTick.Value + (note.DurationTick.Value / 2);

                            var positions = note.GetPhonemePositions();
                            if (positions.Count == 0) { Error(); tx.Result = false; return; }
                            var vibEndTick = note.AbsPosTick.Value + positions[^1];
                            clickTick = (VSMAbsTick)System.Math.Clamp(clickTick.Value, vibStartTick, vibEndTick);
                            VSMRelTick ratio = (vibEndTick - clickTick) * 100L / (vibEndTick - vibStartTick);
                            var err = note.DurationTick.Value * ratio.Value / 100L;
                            if (err != note.VibratoDurationTick.Value && note.SetVibratoDuration((VSMRelTick)err) == false)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor: // パラメータ主張強さ:音の立ち上がりを調整
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmTopFactor: // パラメータ主張強さ:余韻を調整
                        {
                            // The hit type picks the attack or release DVQM. If the note has none,
                            // nothing changes and no error is shown.
                            var dvqm = note.GetDvqm(SearchResults.HitObjectType == PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor);
                            if (dvqm is not null)
                            {
                                // 減じて実際の設定値に変換。
                                var err = this.AssociatedObject.CalcTwoDirectionsPadLogicalY(pos.Y) / 10.0f;
                                if (err != dvqm.TopFactor && dvqm.SetTopFactor(err) == false)
                                {
                                    Error();
                                    tx.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.Vibrato: // ビブラートを調整
                        {
                            // Pad X becomes the rate, clamped to the note's own minimum and
                            // maximum.
                            var effectiveRate = this.AssociatedObject.CalcAllDirectionsPadLogicalX(pos.X);
                            if (effectiveRate < note.GetMinVibratoEventValue(VSMVibratoEventType.Rate))
                            {
                                effectiveRate = note.GetMinVibratoEventValue(VSMVibratoEventType.Rate);
                            }
                            else if (note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate) < effectiveRate)
                            {
                                effectiveRate = note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate);
                            }
                            // Rate and depth are written as separate events at relative tick zero.
                            // A null return means the insert failed.
                            if (effectiveRate != note.VibratoRate && note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Rate, effectiveRate) is null)
                            {
                                Error();
                                tx.Result = false;
                                return;
                            }

                            var effectiveDepth = this.AssociatedObject.CalcAllDirectionsPadLogicalY(pos.Y);
                            if (effectiveDepth < note.GetMinVibratoEventValue(VSMVibratoEventType.Depth))
                            {
                                effectiveDepth = note.GetMinVibratoEventValue(VSMVibratoEventType.Depth);
                            }
                            else if (note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth) < effectiveDepth)
                            {
                                effectiveDepth = note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth);
                            }
                            if (effectiveDepth != note.VibratoDepth)
                            {
                                if (note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Depth, effectiveDepth) is null)
                                {
                                    Error();
                                    tx.Result = false;
                                    return;
                                }

                                // Depthと連動して余韻 DVQM の Top Factor を上げ下げが行われるようにする。
                                var err = (int)(effectiveDepth * 20.0F / 127.0F);
                                var dvqm = note.GetDvqm(isAttack: false);
                                if (dvqm is null || dvqm.SetTopFactor(err / 10.0F) == false)
                                {
                                    Error();
                                    tx.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                }
            }

            // Runs only after the using block has disposed the transaction.
            Finish();

            void Finish()
            {
                this.AssociatedObject.EndEmotionController(SearchResults.HitObjectType);
                // Mode becomes Idle before capture is released. The LostMouseCapture event that
                // ReleaseMouseCapture raises therefore returns early in OnLostMouseCapture.
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            }

            void Error()
            {
                // Shows the edit-error message, then ends the drag as usual.
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Note_Error);
                Finish();
            }
        }

        /// <summary>
        /// マウスキャプチャが失われた時の処理
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.Edit)
            {
                return;
            }

            // Capture is already gone, so this ends the drag without writing note data or calling
            // ReleaseMouseCapture. ClearNominees runs only on this path.
            this.AssociatedObject.ClearNominees();
            this.AssociatedObject.EndEmotionController(SearchResults.HitObjectType);
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
        }
    }
}
