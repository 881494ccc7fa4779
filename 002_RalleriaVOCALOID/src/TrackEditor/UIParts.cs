/*
 * Visual controls for parts on the track editor. A common base holds the part, its tick position
 * and length, and a selection flag; derived from it are an audio-part box and a MIDI-part box that
 * shows rendering progress, alongside a separate nominee rectangle. The audio and MIDI controls
 * re-expose Part under their concrete type by casting the base value. The MIDI control keeps a
 * copy of the renderer's progress; its two observer handlers update that copy for the matching
 * part and invalidate the control, so OnRender repaints the progress fills under the frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// UIPartBaseクラス
    /// </summary>
    public abstract class UIPartBase : Control
    {
        /// <summary>
        /// UIが対象とするパート
        /// </summary>
        public WIVSMPart Part
        { get; protected set; }

        /// <summary>
        /// 絶対位置[Tick]
        /// </summary>
        public VSMAbsTick AbsPosTick
        { get; set; }

        /// <summary>
        /// 長さ[Tick]
        /// </summary>
        public VSMRelTick DurationTick
        { get; set; }

        /// <summary>
        /// 選択済みかどうか
        /// </summary>
        public bool IsSelected
        { get; set; }
    }


    /// <summary>
    /// UIAudioPartクラス
    /// </summary>
    public class UIAudioPart : UIPartBase
    {
        private Rect tmpRect;    // tmpだよ目印

        /// <summary>
        /// UIが対象とするオーディオパート
        /// </summary>
        public new WIVSMAudioPart Part
        {
            // Casts the value stored through the base class's protected setter.
            get => (WIVSMAudioPart)base.Part;
            set => base.Part = value;
        }

        /// <summary>
        /// 枠線
        /// </summary>
        public Pen FramePen
        { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private UIAudioPart() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="audioPart"></param>
        public UIAudioPart(WIVSMAudioPart audioPart)
        {
            this.Part = audioPart;
        }

        /// <summary>
        /// 描く
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || FramePen == null)
            {
                return;
            }

            // 描画する矩形の品定め
            tmpRect.X = FramePen.Thickness;
            tmpRect.Y = 0;
            tmpRect.Width = base.ActualWidth;
            tmpRect.Height = base.ActualHeight;

            RenderUtilites.AddGuidelines(drawingContext, tmpRect, Design.UI.Part.guideLineWidth);
            drawingContext.DrawRectangle(base.Background, FramePen, tmpRect);
        }
    }


    /// <summary>
    /// UIMidiPartクラス
    /// </summary>
    public class UIMidiPart : UIPartBase
    {
        private Rect tmpRect;    // tmpだよ目印
        private Point tmpPt;     // tmpだよ目印
        private Point tmpPt2;    // tmpだよ目印
        private readonly Brush transparentBrush;
        private Pen framePen;

        /// <summary>
        /// UIが対象とするMIDIパート
        /// </summary>
        public new WIVSMMidiPart Part
        {
            get => (WIVSMMidiPart)base.Part;
            set => base.Part = value;
        }

        /// <summary>
        /// パート枠線
        /// </summary>
        public Pen FramePen
        {
            get => framePen;
            // Besides storing the pen, the setter derives ProgressSeparatorPen from a clone with
            // half the brush opacity. Freezable.Clone copies the brush as well, so the caller's
            // pen is left unchanged.
            set
            {
                framePen = value;
                if (value != null)
                {
                    var framePen = value.Clone();
                    var brush = framePen.Brush;
                    brush.Opacity *= 0.5;
                    framePen.Brush = brush;
                    ProgressSeparatorPen = framePen;
                }
                else
                {
                    ProgressSeparatorPen = null;
                }
            }
        }

        /// <summary>
        /// 再生成区間と未生成区間を区切る枠線
        /// </summary>
        private Pen ProgressSeparatorPen
        { get; set; }

        /// <summary>
        /// レンダリング進捗情報
        /// </summary>
        public VSMRendererProgress Progress
        { get; set; } = VSMRendererProgressExtension.ZeroProgress;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UIMidiPart()
        {
            // Filling the outline with a transparent brush rather than null keeps the whole part
            // area hit-testable in WPF.
            transparentBrush = new SolidColorBrush(Colors.Transparent).SafeFreeze();
        }

        /// <summary>
        /// 描く
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
            {
                return;
            }

            // 描画する矩形の品定め
            tmpRect.X = FramePen?.Thickness ?? 1;
            tmpRect.Y = 0;
            tmpRect.Width = base.ActualWidth;
            tmpRect.Height = base.ActualHeight;
            Rect panelRect = tmpRect;

            // ReRendering
            double progress1End = Progress.FirstEnd / 100.0;
            double progress2Begin = Progress.SecondBegin / 100.0;
            double progress2End = Progress.SecondEnd / 100.0;

            if (Progress.BlockRenderingEnabled)
            {
                // 表音：
                tmpRect.X = 0;
                tmpRect.Width = progress1End * base.ActualWidth;
                drawingContext.DrawRectangle(base.Background, null, tmpRect);

                // 表情：
                tmpRect.X = progress2Begin * base.ActualWidth;
                tmpRect.Width = (progress2End - progress2Begin) * base.ActualWidth;
                drawingContext.DrawRectangle(base.Background, null, tmpRect);

                // 再生成範囲と未生成範囲の境界線
                if (Progress.FirstEnd == Progress.SecondBegin && Progress.FirstEnd != 0 && Progress.FirstEnd != 100)
                {
                    tmpPt.X = progress1End * base.ActualWidth;
                    tmpPt.Y = 0;
                    tmpPt2.X = tmpPt.X;
                    tmpPt2.Y = base.ActualHeight;
                    drawingContext.DrawLine(this.FramePen, tmpPt, tmpPt2);
                }
            }
            else
            {
                // Without block rendering, SecondEnd alone sets a bar rising from the bottom. For
                // example, 25% of a 40-pixel height is a 10-pixel bar starting at y 30.
                tmpRect.Height = progress2End * base.ActualHeight;
                tmpRect.Y = base.ActualHeight - tmpRect.Height;
                drawingContext.DrawRectangle(base.Background, null, tmpRect);
            }

            // The outline is drawn last so it sits over the progress fills.
            RenderUtilites.AddGuidelines(drawingContext, panelRect, Design.UI.Part.guideLineWidth);
            drawingContext.DrawRectangle(this.transparentBrush, this.FramePen, panelRect);
        }

        public void OnRendererProgressed(object sender, RendererObserverProgressEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Events arrive for any observed part; only one whose MidiPart equals this control's
            // Part updates it and triggers a repaint.
            if (e.MidiPart.Equals(this.Part))
            {
                this.Progress = e.MidiPart.RendererProgress;
                this.InvalidateVisual();
            }
        }

        public void OnRendererCompleted(object sender, RendererObserverCompleteEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Handled the same way as progress events, so the final progress state is shown on
            // completion.
            if (e.MidiPart.Equals(this.Part))
            {
                this.Progress = e.MidiPart.RendererProgress;
                this.InvalidateVisual();
            }
        }
    }


    /// <summary>
    /// UINomineePartクラス
    /// </summary>
    public class UINomineePart : Control
    {
        private Rect tmpRect;    // tmpだよ目印

        /// <summary>
        /// UIが対象とするパート
        /// </summary>
        public WIVSMPart Part
        { get; set; }

        /// <summary>
        /// 絶対位置[Tick]
        /// </summary>
        public VSMAbsTick AbsPosTick
        { get; set; }

        /// <summary>
        /// ドラッグ開始時の絶対位置[Tick](原点復帰用)
        /// </summary>
        public VSMAbsTick OriginalAbsPosTick
        { get; set; }

        /// <summary>
        /// Y座標[pixel]
        /// </summary>
        public double Y
        { get; set; }

        /// <summary>
        /// 長さ[Tick]
        /// </summary>
        public VSMRelTick DurationTick
        { get; set; }

        /// <summary>
        /// ドラッグ開始時の長さ[Tick](原点復帰用)
        /// </summary>
        public VSMRelTick OriginalDurationTick
        { get; set; }

        /// <summary>
        /// 仮トラックインデックス
        /// </summary>
        public int TrackIndex
        { get; set; }

        /// <summary>
        /// 一時保存用トラックインデックス
        /// </summary>
        public int TempTrackIndex
        { get; set; }

        /// <summary>
        /// ドラッグ開始時のトラックインデックス(原点復帰用)
        /// </summary>
        public int OriginalTrackIndex
        { get; set; }

        /// <summary>
        /// 「パート化」によって関連付けられたUIコントロール
        /// </summary>
        public List<UIControl> RelatedControls { get; } = new List<UIControl> { };

        /// <summary>
        /// Track Editor上の凡例の高さ
        /// </summary>
        public double NomineeHeight
        { get; set; }

        /// <summary>
        /// 1ティック毎の横幅
        /// </summary>
        public double WidthPerTick
        { get; set; }

        /// <summary>
        /// 描く
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
            {
                return;
            }

            // 描画する矩形の品定め
            tmpRect.X = AbsPosTick.Value * WidthPerTick;
            tmpRect.Y = Y;
            tmpRect.Width = DurationTick.Value * WidthPerTick;
            tmpRect.Height = NomineeHeight;

            // 描画
            drawingContext.DrawRectangle(base.Background, null, tmpRect);
        }
    }
}
