/*
 * Drives rectangle selection in the parameter view while Mode is RectangleSelect. Each mouse move
 * redraws the rectangle from MouseDownPoint and feeds horizontal drag scrolling. Releasing
 * converts both corners to ticks and values and selects the bars or breakpoints inside, toggling
 * them when Ctrl is held. It then sends a single ControlParameterSelectionChanged update. Release
 * and capture loss both remove the rectangle and return to Idle.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    //==========================================================================
    //
    // 演奏画面のパラメータビュー用振る舞い (矩形選択)
    //
    //==========================================================================
    public class ParameterViewParameterRectangleSelectBehavior : ParameterViewBehaviorBase
    {
        //----------------------------------------------------------------------
        // OnAttached
        // OnDetaching
        //----------------------------------------------------------------------

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        //----------------------------------------------------------------------
        // RectangleSelect モード時のイベントハンドラ
        // マウスを移動した。
        //----------------------------------------------------------------------
        private void OnMouseMove(object? sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect)
                return;

            MusicalEditorViewModel? vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null)
                return;

            Point p = e.GetPosition(this.AssociatedObject);
            // The rectangle spans the press point and the current point, in either direction.
            this.AssociatedObject.DragRectangle(p, MouseDownPoint);
            vm.HorizontalDragScroll = p.X;
        }

        //----------------------------------------------------------------------
        // RectangleSelect モード時のイベントハンドラ
        //
        // マウスのボタンをリリースした。
        //----------------------------------------------------------------------
        private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect)
                return;

            // 範囲選択処理 !!

            List<UIControlParameter>? uicpgs = this.AssociatedObject.xUIControlParameters.ControlParameters;
            MusicalEditorViewModel? vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            // Nothing to select: the same clean-up as a normal end, without a view update.
            if (vm == null || uicpgs == null || uicpgs.Count == 0)
            {
                this.AssociatedObject.EndDragRectangle();
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            Point p1 = MouseDownPoint;
            Point p2 = e.GetPosition(this.AssociatedObject);

            // ControlParameter 編集
            ControlParameterTypeEnum cpt = this.AssociatedObject.ControlParameterType;
            int minV = MusicalEditorViewModel.GetMinControllerValue(cpt);
            int maxV = MusicalEditorViewModel.GetMaxControllerValue(cpt);

            // QuantizeStrategy.None keeps the tick range at the exact pointer positions rather
            // than snapping.
            VSM.VSMAbsTick t1 = vm.CalcViewPositionToTick(p1.X, QuantizeStrategy.None);
            VSM.VSMAbsTick t2 = vm.CalcViewPositionToTick(p2.X, QuantizeStrategy.None);
            // Lets the user drag leftward. A press at tick 960 and release at 480 gives t1 480 and
            // t2 960, and both ends are inclusive.
            if (t2 < t1)
            {
                // t1 と t2 を交換
                VSM.VSMAbsTick tmp = t2;
                t2 = t1;
                t1 = tmp;
            }

            // パートループ
            for (int k = 0; k < uicpgs.Count; ++k)
            {
                VSM.WIVSMMidiPart? part = uicpgs[k]?.Part;
                List<ControlParameter>? cps = uicpgs[k]?.Ctrls;

                // Parts without a Part or with no items are skipped.
                if ((part != null) && (cps != null) && (cps.Count > 0))
                {
                    // ベロシティ、口の開き (共通の線グループ型)
                    if (cpt == ControlParameterTypeEnum.Velocity || cpt == ControlParameterTypeEnum.Mouth)
                    {
                        int v1 = this.AssociatedObject.ConvertViewPointToControlParameterValue(p1.Y);
                        int v2 = this.AssociatedObject.ConvertViewPointToControlParameterValue(p2.Y);
                        // Bars are only tested against this lower value, so with corners at 40 and
                        // 80 a bar of 100 is picked and a bar of 30 is not.
                        int minVS = (v1 < v2) ? v1 : v2;

                        for (int i = 0; i < cps.Count; ++i)
                        {
                            Bar? bar = cps[i] as Bar;
                            if (bar != null && bar.Note != null)
                            {
                                int value;
                                if (cpt == ControlParameterTypeEnum.Velocity)
                                {
                                    value = bar.Note.NoteVelocity;
                                }
                                else
                                {
                                    value = bar.Note.GetNoteExpression().Opening;
                                }

                                // 範囲外なら対象外
                                if (t1 <= bar.Note.AbsPosTick && bar.Note.AbsPosTick <= t2 &&
                                    minVS <= value)
                                {
                                    // Ctrl toggles each bar inside the rectangle. Without Ctrl,
                                    // bars are only added and bars outside keep their state.
                                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                                    {
                                        // Ctrl がオンの場合は反転
                                        bar.IsSelected = !bar.IsSelected;
                                    }
                                    else
                                    {
                                        // Ctrl がオフの場合はそのまま選択
                                        bar.IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                    // ピッチベンド、ダイナミクス (1つの線型)
                    else
                    {
                        int v1 = this.AssociatedObject.ConvertViewPointToControlParameterValue(p1.Y);
                        int v2 = this.AssociatedObject.ConvertViewPointToControlParameterValue(p2.Y);
                        int minVS = (v1 < v2) ? v1 : v2;
                        // Breakpoints must lie within both value bounds, inclusive, e.g. corners
                        // 40 and 80 pick values 40 through 80.
                        int maxVS = (v1 < v2) ? v2 : v1;

                        for (int i = 0; i < cps.Count; ++i)
                        {
                            BreakPoint? bp = cps[i] as BreakPoint;
                            if (bp != null && bp.Controller != null)
                            {
                                // 範囲外なら対象外
                                if (t1 <= bp.Controller.AbsPosTick && bp.Controller.AbsPosTick <= t2 &&
                                    minVS <= bp.Controller.Value && bp.Controller.Value <= maxVS)
                                {
                                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                                    {
                                        // Breakpoint selection lives on the controller, while bars
                                        // keep theirs in IsSelected.
                                        bp.Controller.Selected = !bp.Controller.Selected;
                                    }
                                    else
                                    {
                                        bp.Controller.Selected = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // One notification after all parts, instead of one per changed item.
            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged, null, null);

            //--------------------------------------------------

            this.AssociatedObject.EndDragRectangle();
            // Mode becomes Idle before ReleaseMouseCapture, so the resulting LostMouseCapture
            // returns early and EndDragRectangle is not called twice.
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        //----------------------------------------------------------------------
        // RectangleSelect モード時のイベントハンドラ
        //
        // 操作中にキャンセルされた場合
        //----------------------------------------------------------------------
        private void OnLostMouseCapture(object? sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect)
                return;
            // A cancelled drag only removes the rectangle; no selection is changed and no update
            // is sent.
            this.AssociatedObject.EndDragRectangle();

            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }
    }
}
