/*
 * Gives visual feedback for mouse drags on the piano roll: a note-name label that follows the
 * cursor and stays inside the viewport, emotion-mode hit and resize rectangles and direction pads,
 * and "nominee" overlays that preview pitch, vibrato and amplitude handle drags. Most interactions
 * come as Begin, Update and End calls made in that order. Begin records where the cursor grabbed a
 * handle, flags the real handle as dragging and shows an overlay over the note. Update redraws it,
 * and End clears the flag, hides the overlay and redraws the curves. The Calc methods turn cursor
 * positions into parameter values, and the shared tmpMargin field is reused as a scratch Thickness
 * by most methods.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
	/// <summary>
	/// PianorollView.xaml の相互作用ロジック
	/// </summary>
	public partial class PianorollView : ViewBase
	{
		#region Public Methods

    /// <summary>
    /// ピアノロールマウスカーソルの高さ位置にある音名を表示する。
    /// </summary>
    /// <param name="height">音名を変更できる最大のY座標。全キーの高さ</param>
    /// <param name="pt">位置</param>
    /// <param name="isMove">True なら、ノート移動中の表示なので、移動中のノートの左上に音名を表示する</param>
    /// <param name="updateNoteNumber">False なら音名は変更しない。デフォルトは True</param>
    public void UpdateMouseCursorNoteNumber(double height, Point pt, bool isMove, bool updateNoteNumber = true)
    {
      // Without a view model, nothing is computed, so the label keeps its previous text and
      // position.
      var mevm = MusicalEditorVM;
      if (mevm is null) {
        return;
      }

      if (updateNoteNumber) {
        // 現在の縦位置から音名を取得して Label に表示する。音名の変更は配置を換えないので先に表示
        var noteNumber = mevm.GetNoteNumber(height, pt.Y);
        xMouseCursorNoteNumber.Content = mevm.NoteNumberToName(noteNumber);
      }

      // ノートのY位置が、pt を含む位置になるよう margin を設定
      // 注意 : 相対位置指定で設定したノートの
      // margin.Top と margin.Bottom の配列がイレギュラー（bottom < top）にならないように。
      var margin = new Thickness(pt.X + Note.toolTipHorizontalOffset, pt.Y + Note.toolTipVerticalOffset, 0, 0);
      // Right and Bottom briefly hold the label's right and bottom edges rather than margin
      // distances, so the clamping below can compare edges directly. For example, Top 100 with
      // ActualHeight 20 gives Bottom 120.
      margin.Bottom = margin.Top + xMouseCursorNoteNumber.ActualHeight;
      margin.Right = margin.Left + xMouseCursorNoteNumber.ActualWidth;

      // 縦方向
      var viewer = Parent as ZoomScrollViewer;
      // This exit comes after the label text may already have changed, but the label is neither
      // moved nor made visible.
      if (viewer is null) {
        return;
      }
      var vRect = viewer.ViewportRect();
      var allKeyHeight = mevm.AllKeyHeight;
      // A keyboard shorter than the viewport is clamped to the key area [0, allKeyHeight];
      // otherwise the label is clamped to the visible viewport. Example: allKeyHeight 500, label
      // height 20 and Top 490 give Bottom 510 > 500, so Bottom becomes 500 and Top 480.
      if (allKeyHeight < vRect.Height) {
        // viewport height より short keyboard の高さが低い場合。下端位置をずらさない
        if (margin.Top < 0) {
          margin.Top = 0;
          margin.Bottom = margin.Top + xMouseCursorNoteNumber.ActualHeight;
        }
        else if (allKeyHeight < margin.Bottom) {
          margin.Bottom = allKeyHeight;
          margin.Top = margin.Bottom - xMouseCursorNoteNumber.ActualHeight;
        }
      }
      else {
        // viewport height より short keyboard の高さが大きい場合
        if (margin.Top < vRect.Top) {
          margin.Top = vRect.Top;
          margin.Bottom = margin.Top + xMouseCursorNoteNumber.ActualHeight;
        }
        else if (vRect.Bottom < margin.Bottom) {
          margin.Bottom = vRect.Bottom;
          margin.Top = margin.Bottom -xMouseCursorNoteNumber.ActualHeight;
        }
      }

      // 横方向
      if (margin.Left < vRect.Left) {
        margin.Left = vRect.Left;
      }
      else if (vRect.Right < margin.Right) {
        if (isMove) {
          // During a note move, the flip mirrors the normal offset. With pt.X 800, offset 10 and
          // width 40, Left is 750, so the label ends 10 to the left of the cursor. Otherwise, as
          // in the next branch, it ends exactly at the cursor (Left 760).
          margin.Left = (pt.X - Note.toolTipHorizontalOffset) - xMouseCursorNoteNumber.ActualWidth;
        }
        else {
          margin.Left = pt.X - xMouseCursorNoteNumber.ActualWidth;
        }
      }

      xMouseCursorNoteNumber.Margin = margin;
      xMouseCursorNoteNumber.Visibility = Visibility.Visible;
    }

    // <remarks>
    // 図形パス案はプレビュー画面の×2で処理落ちが発生するのと、
    // イベントとの衝突を防ぐのが困難であることが判明したため、
    // ただの Rectangle
    // にしてしまうことにした
    // </remarks>
    public void UpdateEmotionHitRectangle(EmotionModeSearchResults searchResults)
    {
      // On a hit, the rectangle spans LeftPos to RightPos and the full height of the active-track
      // canvas. A reversed span gives width 0: for example, Left 120 and Right 100 give 0 rather
      // than -20. Visibility is only written when it actually changes.
      if (searchResults.HitObjectType != HitObjectTypeEnum.None) {
        if (xEmotionHitRectangle.Visibility != Visibility.Visible) {
          xEmotionHitRectangle.Visibility = Visibility.Visible;
        }
        tmpMargin.Left = searchResults.LeftPos;
        tmpMargin.Top = 0;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xEmotionHitRectangle.Margin = tmpMargin;
        xEmotionHitRectangle.Width = Math.Max(searchResults.RightPos - searchResults.LeftPos, 0.0);
        xEmotionHitRectangle.Height = xNoteInsideActiveTrackCanvas.ActualHeight;
        return;
      }

      // On a miss, the rectangle is collapsed and reset to zero size only if it is still visible,
      // so repeated misses skip these writes.
      if (xEmotionHitRectangle.Visibility == Visibility.Visible) {
        // エモーモードから抜けるときは Rectangle を隠す
        xEmotionHitRectangle.Visibility = Visibility.Collapsed;
        tmpMargin.Left = 0;
        tmpMargin.Top = 0;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xEmotionHitRectangle.Margin = tmpMargin;
        xEmotionHitRectangle.Width = 0;
        xEmotionHitRectangle.Height = 0;
      }
    }

    /// <summary>
    /// Performs the same reset as the miss branch of UpdateEmotionHitRectangle, but without needing
    /// search results.
    /// </summary>
    public void HideEmotionHitRectangle()
    {
      if (xEmotionHitRectangle.Visibility == Visibility.Visible) {
        xEmotionHitRectangle.Visibility = Visibility.Collapsed;
        tmpMargin.Left = 0;
        tmpMargin.Top = 0;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xEmotionHitRectangle.Margin = tmpMargin;
        xEmotionHitRectangle.Width = 0;
        xEmotionHitRectangle.Height = 0;
      }
    }

    /// <summary>
    /// The scratch margin starts at the cursor. Velocity and the speed and length types show the
    /// resize rectangle there. The four weight and top-factor types use the vertical two-direction
    /// pad, and Vibrato uses the all-direction pad. Any other type shows nothing. Logical ranges
    /// are truncated to int before they reach the pads.
    /// </summary>
    public void BeginEmotionController(HitObjectTypeEnum type, Point pt, EmotionDragArgs dragArgs)
    {
      tmpMargin.Left = pt.X;
      tmpMargin.Top = pt.Y;
      tmpMargin.Right = 0;
      tmpMargin.Bottom = 0;

      switch (type) {
      case HitObjectTypeEnum.Velocity:
      case HitObjectTypeEnum.HmmWeightDuration:
      case HitObjectTypeEnum.AttackDvqmSpeed:
      case HitObjectTypeEnum.ReleaseDvqmSpeed:
      case HitObjectTypeEnum.VibratoLength:
        xEmotionResizeRectangle.Margin = tmpMargin;
        xEmotionResizeRectangle.Visibility = Visibility.Visible;
        break;
      case HitObjectTypeEnum.AttackHmmWeight:
      case HitObjectTypeEnum.AttackDvqmTopFactor:
      case HitObjectTypeEnum.ReleaseHmmWeight:
      case HitObjectTypeEnum.ReleaseDvqmTopFactor:
        xTwoDirectionPad.SetLogicalRange((int)dragArgs.MinY, (int)dragArgs.MaxY);
        // The pad must receive the cursor margin before tmpMargin is rewritten below. Otherwise
        // the pad would be placed at the controller's in-pad position instead of at the cursor.
        xTwoDirectionPad.SetBeginMargin(tmpMargin, dragArgs.LogicalY);
        tmpMargin.Left = 0;
        // The controller knob sits at the drag's current logical Y inside the pad, with X fixed at
        // 0, because this pad only moves vertically.
        tmpMargin.Top = (double)dragArgs.LogicalY;
        xTwoDirectionPad.SetBeginControllerMargin(tmpMargin);
        xTwoDirectionPad.Visibility = Visibility.Visible;
        break;
      case HitObjectTypeEnum.Vibrato:
        xAllDirectionPad.SetLogicalRange((int)dragArgs.MinX, (int)dragArgs.MaxX, (int)dragArgs.MinY, (int)dragArgs.MaxY);
        xAllDirectionPad.SetBeginMargin(tmpMargin, dragArgs.LogicalX, dragArgs.LogicalY);
        tmpMargin.Left = dragArgs.LogicalX;
        tmpMargin.Top = dragArgs.LogicalY;
        xAllDirectionPad.SetBeginControllerMargin(tmpMargin);
        xAllDirectionPad.Visibility = Visibility.Visible;
        break;
      }
    }

    /// <summary>
    /// The grouping here differs from BeginEmotionController's resize group. Velocity,
    /// ReleaseDvqmSpeed and VibratoLength keep the right edge at RightPos and move the left edge.
    /// HmmWeightDuration and AttackDvqmSpeed keep the left edge at LeftPos and move the right edge.
    /// Pads only move their controller knob.
    /// </summary>
    public void UpdateEmotionController(Point mouseCursorPosition, EmotionModeSearchResults searchResults, EmotionDragArgs dragArgs)
    {
      var hitType = searchResults.HitObjectType;
      switch (hitType) {
      case HitObjectTypeEnum.Velocity:
      case HitObjectTypeEnum.ReleaseDvqmSpeed:
      case HitObjectTypeEnum.VibratoLength:
        // The cursor X is clamped to [MinX, MaxX]. Example: Min 100, Max 300 and cursor 350 give
        // fixedX 300, and RightPos 400 then gives width 100.
        var fixedX = mouseCursorPosition.X < dragArgs.MinX ? dragArgs.MinX : dragArgs.MaxX < mouseCursorPosition.X ? dragArgs.MaxX : mouseCursorPosition.X;
        var width = searchResults.RightPos - fixedX;

        tmpMargin.Left = fixedX;
        tmpMargin.Top = 0;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xEmotionResizeRectangle.Margin = tmpMargin;
        xEmotionResizeRectangle.Width = width >= 0 ? width : 0;
        // This rectangle uses the whole view's height, whereas the hit rectangle uses the
        // active-track canvas height.
        xEmotionResizeRectangle.Height = this.ActualHeight; break;
      case HitObjectTypeEnum.HmmWeightDuration:
      case HitObjectTypeEnum.AttackDvqmSpeed:
        var fixedX2 = mouseCursorPosition.X < dragArgs.MinX ? dragArgs.MinX : dragArgs.MaxX < mouseCursorPosition.X ? dragArgs.MaxX : mouseCursorPosition.X;
        // Example: LeftPos 100, MinX 80 and cursor 50 give fixedX2 80 and width2 -20, which is
        // shown as width 0.
        var width2 = fixedX2 - searchResults.LeftPos;

        tmpMargin.Left = searchResults.LeftPos;
        tmpMargin.Top = 0;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xEmotionResizeRectangle.Margin = tmpMargin;
        xEmotionResizeRectangle.Width = width2 >= 0 ? width2 : 0;
        xEmotionResizeRectangle.Height = this.ActualHeight;
        break;
      case HitObjectTypeEnum.AttackHmmWeight:
      case HitObjectTypeEnum.AttackDvqmTopFactor:
      case HitObjectTypeEnum.ReleaseHmmWeight:
      case HitObjectTypeEnum.ReleaseDvqmTopFactor:
        tmpMargin.Left = 0;
        // Only the cursor's Y is used, matching the vertical-only two-direction pad.
        tmpMargin.Top = (double)mouseCursorPosition.Y;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xTwoDirectionPad.SetDragControllerMargin(tmpMargin);
        break;
      case HitObjectTypeEnum.Vibrato:
        tmpMargin.Left = (double)mouseCursorPosition.X;
        tmpMargin.Top = (double)mouseCursorPosition.Y;
        tmpMargin.Right = 0;
        tmpMargin.Bottom = 0;
        xAllDirectionPad.SetDragControllerMargin(tmpMargin);
        break;
      }
    }

    public void EndEmotionController(HitObjectTypeEnum type)
    {
      // The type groups match BeginEmotionController, so passing the same type hides exactly what
      // Begin showed. The resize rectangle is also shrunk to zero; the pads are only collapsed.
      switch (type) {
      case HitObjectTypeEnum.Velocity:
      case HitObjectTypeEnum.HmmWeightDuration:
      case HitObjectTypeEnum.AttackDvqmSpeed:
      case HitObjectTypeEnum.ReleaseDvqmSpeed:
      case HitObjectTypeEnum.VibratoLength:
        xEmotionResizeRectangle.Width = 0;
        xEmotionResizeRectangle.Height = 0;
        xEmotionResizeRectangle.Visibility = Visibility.Collapsed;
        break;
      case HitObjectTypeEnum.AttackHmmWeight:
      case HitObjectTypeEnum.AttackDvqmTopFactor:
      case HitObjectTypeEnum.ReleaseHmmWeight:
      case HitObjectTypeEnum.ReleaseDvqmTopFactor:
        xTwoDirectionPad.Visibility = Visibility.Collapsed;
        break;
      case HitObjectTypeEnum.Vibrato:
        xAllDirectionPad.Visibility = Visibility.Collapsed;
        break;
      }
    }

    /// <summary>
    /// Converts a local Y to a logical value using the pad's own conversion. The pad's range was
    /// set by BeginEmotionController.
    /// </summary>
    public int CalcTwoDirectionsPadLogicalY(double localY)
    {
      return xTwoDirectionPad.CalcLogicalY(localY);
    }

    public int CalcAllDirectionsPadLogicalX(double localX)
    {
      return xAllDirectionPad.CalcLogicalX(localX);
    }

    public int CalcAllDirectionsPadLogicalY(double localY)
    {
      return xAllDirectionPad.CalcLogicalY(localY);
    }

    public bool IsVisibleDirectionPad()
    {
      // This is true between BeginEmotionController and EndEmotionController for the pad-based
      // types, since those are the only places that show and collapse the pads.
      return xAllDirectionPad.Visibility == Visibility.Visible || xTwoDirectionPad.Visibility == Visibility.Visible;
    }

    public void BeginMovePitchHandle(WIVSMNote note, PitchHandleType type, Point pt)
    {
      var mevm = MusicalEditorVM;
      if (mevm is null || note is null) {
        return;
      }

      // The handle's value at drag start is read from the note's AI expression and handed to the
      // overlay as its starting value.
      VSMAiNoteExpression expression = note.GetAiNoteExpression();
      double current;

      switch (type) {
      case PitchHandleType.Fine:
        current = expression.PitchFine;
        // CursorOffsetY is the distance from the handle's top to the grab point. Reusing it below
        // keeps the overlay under the cursor exactly as the handle was grabbed.
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_Fine.Margin.Top;
        xPitchHandle_Fine.IsDraggingHandle = true;
        break;
      case PitchHandleType.DriftStart:
        current = expression.PitchDriftStart;
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_DriftStart.Margin.Top;
        xPitchHandle_DriftStart.IsDraggingHandle = true;
        break;
      case PitchHandleType.DriftEnd:
        current = expression.PitchDriftEnd;
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_DriftEnd.Margin.Top;
        xPitchHandle_DriftEnd.IsDraggingHandle = true;
        break;
      case PitchHandleType.ScalingOrigin:
        current = expression.PitchScalingOrigin;
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_ScalingOrigin.Margin.Top;
        xPitchHandle_ScalingOrigin.IsDraggingHandle = true;
        break;
      case PitchHandleType.TransitionStart:
        current = expression.PitchTransitionStart;
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_TransitionStart.Margin.Top;
        xPitchHandle_TransitionStart.IsDraggingHandle = true;
        break;
      case PitchHandleType.TransitionEnd:
        current = expression.PitchTransitionEnd;
        xNomineePitchHandle.CursorOffsetY = pt.Y - xPitchHandle_TransitionEnd.Margin.Top;
        xPitchHandle_TransitionEnd.IsDraggingHandle = true;
        break;
      case PitchHandleType.None:
      default:
        // None and unknown types return before Type is set or anything is shown.
        return ;
      }

      // Pitch overlays span the note's phoneme ticks, while the vibrato and amplitude overlays
      // below span AbsPosTick to AbsEndTick.
      var posX = mevm.CalcTickToViewPosition(note.AbsBeginPhonemeTick);
      var endX = mevm.CalcTickToViewPosition(note.AbsEndPhonemeTick);
      var posY = mevm.CalcNoteTopPosition(note);
      var width = endX - posX;

      tmpMargin.Left = posX;
      // Example: a handle top of 200 with the cursor at 207 gives offset 7, so a note top of 180
      // places the overlay at Top 187.
      tmpMargin.Top = posY + xNomineePitchHandle.CursorOffsetY;
      tmpMargin.Right = 0;
      tmpMargin.Bottom = 0;
      xNomineePitchHandle.Type = type;
      xNomineePitchHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, current);
    }

    public void UpdateMovePitchHandle(Point mouseCursorPosition)
    {
      // Only the vertical cursor position is used, because pitch handles are dragged vertically.
      xNomineePitchHandle.Redraw(mouseCursorPosition.Y);
    }

    public void UpdatePitchCurve()
    {
      DrawVibratoPitchCurveCanvas();
      DrawPitchBendPitchCurveCanvas();
      MusicalEditorVM?.UpdateViewport();
    }

    public void UpdateAmplitudeCurve()
    {
      DrawAmplitudeCurveCanvas(MusicalEditorVM);
      MusicalEditorVM?.UpdateViewport();
    }

    public void EndMovePitchHandle()
    {
      // This relies on the Type stored by BeginMovePitchHandle to clear the flag on the handle
      // that was actually grabbed.
      switch (xNomineePitchHandle.Type) {
      case PitchHandleType.Fine:
        xPitchHandle_Fine.IsDraggingHandle = false;
        break;
      case PitchHandleType.DriftStart:
        xPitchHandle_DriftStart.IsDraggingHandle = false;
        break;
      case PitchHandleType.DriftEnd:
        xPitchHandle_DriftEnd.IsDraggingHandle = false;
        break;
      case PitchHandleType.ScalingOrigin:
        xPitchHandle_ScalingOrigin.IsDraggingHandle = false;
        break;
      case PitchHandleType.TransitionStart:
        xPitchHandle_TransitionStart.IsDraggingHandle = false;
        break;
      case PitchHandleType.TransitionEnd:
        xPitchHandle_TransitionEnd.IsDraggingHandle = false;
        break;
      case PitchHandleType.None:
        break;
      }

      xNomineePitchHandle.Hide();

      // Curves are redrawn after the overlay hides, so the view reflects the committed value.
      UpdatePitchCurve();
    }

    public float CalcPitchHandleOffsetY(double y)
    {
      float offset = xNomineePitchHandle.CalcHandleOffsetY(y);
      // The cached cursor Y changes only when nothing is cached yet or the offset changes. It
      // therefore holds the Y at which the current offset was first reached. Example: Y 100 gives
      // 0.1 and is cached; Y 101 also gives 0.1, so 100 stays; Y 105 gives 0.2, so 105 is cached.
      if (xNomineePitchHandle.LastCalculatedCursorY is null ||
          offset != xNomineePitchHandle.LastCalculatedOffset) {
        xNomineePitchHandle.LastCalculatedCursorY = y;
        xNomineePitchHandle.LastCalculatedOffset = offset;
      }
      return offset;
    }

    public void UpdateSpeechBubblePitchHandleValue(PitchHandleType pitchHandleType, VSMAiNoteExpression initialAiNoteExpression, float offset)
    {
      float minAiNoteExpression = WIVSMNote.MinAiNoteExpression;
      float maxAiNoteExpression = WIVSMNote.MaxAiNoteExpression;

      // For None, next stays 0 and is still clamped and displayed.
      float next = 0;

      switch (pitchHandleType) {
      case PitchHandleType.Fine:
        // The offset is added to the value captured at drag start, not the live value, so repeated
        // calls during one drag do not accumulate.
        next = initialAiNoteExpression.PitchFine + offset;
        break;
      case PitchHandleType.DriftStart:
        next = initialAiNoteExpression.PitchDriftStart + offset;
        break;
      case PitchHandleType.DriftEnd:
        next = initialAiNoteExpression.PitchDriftEnd + offset;
        break;
      case PitchHandleType.ScalingOrigin:
        next = initialAiNoteExpression.PitchScalingOrigin + offset;
        break;
      case PitchHandleType.TransitionStart:
        next = initialAiNoteExpression.PitchTransitionStart + offset;
        break;
      case PitchHandleType.TransitionEnd:
        next = initialAiNoteExpression.PitchTransitionEnd + offset;
        break;
      case PitchHandleType.None:
        break;
      }
      next = Math.Clamp(next, minAiNoteExpression, maxAiNoteExpression);

      // The value is shown multiplied by 100. Example: initial 0.25 plus offset 0.1 clamps to 0.35
      // if inside the range and displays as about 35.
      xHandleValue.SetPitchParameterValueFormattedText(pitchHandleType, next*100);
      xHandleValue.Update();
    }

    public void BeginMoveVibratoHandle(WIVSMNote note, VibratoHandleType type, Point pt)
    {
      var mevm = MusicalEditorVM;
      if (mevm is null || note is null) {
        return;
      }

      var posX = mevm.CalcTickToViewPosition(note.AbsPosTick);
      var endX = mevm.CalcTickToViewPosition(note.AbsEndTick);
      var posY = mevm.CalcNoteTopPosition(note);
      var width = endX - posX;
      // Type is set before the switch, so EndMoveVibratoHandle sees it even when the type is None
      // and nothing was shown.
      xNomineeVibratoHandle.Type = type;

      tmpMargin.Right = 0;
      tmpMargin.Bottom = 0;
      switch (type) {
      case VibratoHandleType.Rate:
        xNomineeVibratoHandle.CursorOffsetY = pt.Y - xVibratoHandle_Rate.Margin.Top;
        // The vertical-drag types share one color set and one placement rule with the pitch
        // handles: note top plus grab offset, starting from the note's current value.
        xNomineeVibratoHandle.SetHandleColor(brushTransparentEditHandleFrame, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
        xVibratoHandle_Rate.IsDraggingHandle = true;
        tmpMargin.Left = posX;
        tmpMargin.Top = posY + xNomineeVibratoHandle.CursorOffsetY;
        xNomineeVibratoHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, note.VibratoRate);
        break;
      case VibratoHandleType.Duration:
        xNomineeVibratoHandle.CursorPoint = pt;
        // Duration is dragged horizontally. CursorOffsetX is measured from the handle's drawn
        // position (its left margin plus CalcHandlePosition), not from its margin alone.
        xNomineeVibratoHandle.CursorOffsetX = pt.X - (xVibratoHandle_Duration.Margin.Left + xVibratoHandle_Duration.CalcHandlePosition());
        xNomineeVibratoHandle.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
        // The real Duration handle is hidden while the overlay stands in for it, and the overlay
        // itself carries the dragging flag. EndMoveVibratoHandle reverses both.
        xVibratoHandle_Duration.Visibility = Visibility.Collapsed;
        xNomineeVibratoHandle.IsDraggingHandle = true;
        tmpMargin.Left = posX;
        tmpMargin.Top = posY;
        // The overlay sits at the note top with no grab offset and a starting value of 0, since
        // this drag is horizontal.
        xNomineeVibratoHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, 0);
        break;
      case VibratoHandleType.Depth:
        xNomineeVibratoHandle.CursorOffsetY = pt.Y - xVibratoHandle_Depth.Margin.Top;
        xNomineeVibratoHandle.SetHandleColor(brushTransparentEditHandleFrame, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
        xVibratoHandle_Depth.IsDraggingHandle = true;
        tmpMargin.Left = posX;
        tmpMargin.Top = posY + xNomineeVibratoHandle.CursorOffsetY;
        xNomineeVibratoHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, note.VibratoDepth);
        break;
      case VibratoHandleType.LeadingDepth:
        xNomineeVibratoHandle.CursorOffsetY = pt.Y - xVibratoHandle_LeadingDepth.Margin.Top;
        xNomineeVibratoHandle.SetHandleColor(brushTransparentEditHandleFrame, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
        xVibratoHandle_LeadingDepth.IsDraggingHandle = true;
        tmpMargin.Left = posX;
        tmpMargin.Top = posY + xNomineeVibratoHandle.CursorOffsetY;
        xNomineeVibratoHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, note.VibratoLeadingDepth);
        break;
      case VibratoHandleType.FollowingDepth:
        xNomineeVibratoHandle.CursorOffsetY = pt.Y - xVibratoHandle_FollowingDepth.Margin.Top;
        xNomineeVibratoHandle.SetHandleColor(brushTransparentEditHandleFrame, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
        xVibratoHandle_FollowingDepth.IsDraggingHandle = true;
        tmpMargin.Left = posX;
        tmpMargin.Top = posY + xNomineeVibratoHandle.CursorOffsetY;
        xNomineeVibratoHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, note.VibratoFollowingDepth);
        break;
      case VibratoHandleType.None:
      default:
        break;
      }
    }

    public void UpdateMoveVibratoHandle(WIVSMNote note, Point mouseCursorPosition)
    {
      xNomineeVibratoHandle.Redraw(note, mouseCursorPosition);
    }

    public void EndMoveVibratoHandle()
    {
      switch (xNomineeVibratoHandle.Type) {
      case VibratoHandleType.Rate:
        xVibratoHandle_Rate.IsDraggingHandle = false;
        break;
      // Duration restores the hidden real handle and clears the overlay's own flag; the other
      // types clear the real handle's flag.
      case VibratoHandleType.Duration:
        xVibratoHandle_Duration.Visibility = Visibility.Visible;
        xNomineeVibratoHandle.IsDraggingHandle = false;
        break;
      case VibratoHandleType.Depth:
        xVibratoHandle_Depth.IsDraggingHandle = false;
        break;
      case VibratoHandleType.LeadingDepth:
        xVibratoHandle_LeadingDepth.IsDraggingHandle = false;
        break;
      case VibratoHandleType.FollowingDepth:
        xVibratoHandle_FollowingDepth.IsDraggingHandle = false;
        break;
      case VibratoHandleType.None:
        break;
      }

      xNomineeVibratoHandle.Hide();

      UpdatePitchCurve();
    }


    public int CalcVibratoRate(int vibratoRate, Point pt)
    {
      // The same first-reached-Y caching as CalcPitchHandleOffsetY is used. The offset is then
      // added to the drag-start rate and clamped to 0..127; for example, 120 + 15 gives 127.
      int result = xNomineeVibratoHandle.CalcVibratoRateOffset(pt.Y);
      if (xNomineeVibratoHandle.LastCalculatedCursorY is null ||
          result != xNomineeVibratoHandle.LastCalculatedOffset) {
        xNomineeVibratoHandle.LastCalculatedCursorY = pt.Y;
        xNomineeVibratoHandle.LastCalculatedOffset = result;
      }
      result = Math.Clamp(vibratoRate + result, 0, 127);
      return result;
    }

    public int CalcVibratoDepth(int vibratoDepth, Point pt)
    {
      int result = xNomineeVibratoHandle.CalcVibratoDepthOffset(pt.Y);
      if (xNomineeVibratoHandle.LastCalculatedCursorY is null ||
          result != xNomineeVibratoHandle.LastCalculatedOffset) {
        xNomineeVibratoHandle.LastCalculatedCursorY = pt.Y;
        xNomineeVibratoHandle.LastCalculatedOffset = result;
      }
      result = Math.Clamp(vibratoDepth + result, 0, 127);
      return result;
    }

    public int CalcVibratoLeadingDepth(int vibratoLeadingDepth, Point pt)
    {
      // Leading and following depth reuse the depth offset calculation but clamp to Note's AI
      // vibrato depth limits instead of 0..127.
      int result = xNomineeVibratoHandle.CalcVibratoDepthOffset(pt.Y);
      if (xNomineeVibratoHandle.LastCalculatedCursorY is null ||
          result != xNomineeVibratoHandle.LastCalculatedOffset) {
        xNomineeVibratoHandle.LastCalculatedCursorY = pt.Y;
        xNomineeVibratoHandle.LastCalculatedOffset = result;
      }
      result = Math.Clamp(vibratoLeadingDepth + result, Note.minAiVibratoDepthHandleValue, Note.maxAiVibratoDepthHandleValue);
      return result;
    }

    public int CalcVibratoFollowingDepth(int vibratoFollowingDepth, Point pt)
    {
      int result = xNomineeVibratoHandle.CalcVibratoDepthOffset(pt.Y);
      if (xNomineeVibratoHandle.LastCalculatedCursorY is null ||
          result != xNomineeVibratoHandle.LastCalculatedOffset) {
        xNomineeVibratoHandle.LastCalculatedCursorY = pt.Y;
        xNomineeVibratoHandle.LastCalculatedOffset = result;
      }
      result = Math.Clamp(vibratoFollowingDepth + result, Note.minAiVibratoDepthHandleValue, Note.maxAiVibratoDepthHandleValue);
      return result;
    }

    public double CalcVibratoDurationRatio(WIVSMNote note, Point pt)
    {
      // A null note yields 0 rather than asking the overlay for a ratio.
      if (note == null) {
        return 0;
      }

      double result = xNomineeVibratoHandle.CalcVibratoDurationRatio(note, pt.X);
      return result;
    }

    public void UpdateSpeechBubbleVibratoHandleValue(WIVSMNote note, VibratoHandleType vibratoHandleType, VibratoEditBehavior.VibratoValue initialVibratoValue, Point pt)
    {
      double value = 0;
      // Each value is computed from the drag-start values. As a side effect, calling the Calc
      // methods also refreshes the overlay's cached cursor Y and offset.
      switch (vibratoHandleType) {
      case VibratoHandleType.Rate:
        value = CalcVibratoRate(initialVibratoValue.Rate, pt);
        break;
      case VibratoHandleType.Duration:
        // The duration ratio is converted to a start ratio and then to a rounded percent; for
        // example, 0.374 becomes 37.
        value = (int)Math.Round(UINomineeVibratoHandle.GetDurationStartRatioFromDurationRatio(CalcVibratoDurationRatio(note, pt)) * 100);
        break;
      case VibratoHandleType.Depth:
        value = CalcVibratoDepth(initialVibratoValue.Depth, pt);
        break;
      case VibratoHandleType.LeadingDepth:
        value = CalcVibratoLeadingDepth(initialVibratoValue.LeadingDepth, pt);
        break;
      case VibratoHandleType.FollowingDepth:
        value = CalcVibratoFollowingDepth(initialVibratoValue.FollowingDepth, pt);
        break;
      case VibratoHandleType.None:
      default:
        break;
      }

      xHandleValue.SetVibratoParameterValueFormattedText(vibratoHandleType, (int)value);

      // Only the Duration overlay moves sideways, so its bubble is re-placed around the overlay's
      // handle center. The other types only refresh the text. pt is reused for the bubble
      // position.
      if (vibratoHandleType == VibratoHandleType.Duration) {
        pt = GetSpeechBubblePoint(xHandleValue.speechBubbleType, xNomineeVibratoHandle.HandleCenterPoint(), xHandleValue.ActualWidth, xHandleValue.ActualHeight);
        tmpMargin.Left = pt.X;
        tmpMargin.Top = pt.Y;
        xHandleValue.Show(tmpMargin);
      }
      else {
        xHandleValue.Update();
      }    
    }
    

    /// <summary>
    /// Works like BeginMovePitchHandle, but the overlay spans the note's full ticks. None returns
    /// before anything is shown.
    /// </summary>
    public void BeginMoveAmplitudeHandle(WIVSMNote note, AmplitudeHandleType type, Point pt)
    {
      var mevm = MusicalEditorVM;
      if (mevm is null || note is null) {
        return;
      }

      VSMAiNoteExpression expression = note.GetAiNoteExpression();
      double current;

      switch (type) {
      case AmplitudeHandleType.Whole:
        current = expression.AmplitudeWhole;
        xNomineeAmplitudeHandle.CursorOffsetY = pt.Y - xAmplitudeHandle_Whole.Margin.Top;
        xAmplitudeHandle_Whole.IsDraggingHandle = true;
        break;
      case AmplitudeHandleType.Start:
        current = expression.AmplitudeStart;
        xNomineeAmplitudeHandle.CursorOffsetY = pt.Y - xAmplitudeHandle_Start.Margin.Top;
        xAmplitudeHandle_Start.IsDraggingHandle = true;
        break;
      case AmplitudeHandleType.End:
        current = expression.AmplitudeEnd;
        xNomineeAmplitudeHandle.CursorOffsetY = pt.Y - xAmplitudeHandle_End.Margin.Top;
        xAmplitudeHandle_End.IsDraggingHandle = true;
        break;
      case AmplitudeHandleType.None:
      default:
        return;
      }

      var posX = mevm.CalcTickToViewPosition(note.AbsPosTick);
      var endX = mevm.CalcTickToViewPosition(note.AbsEndTick);
      var posY = mevm.CalcNoteTopPosition(note);
      var width = endX - posX;

      tmpMargin.Left = posX;
      tmpMargin.Top = posY + xNomineeAmplitudeHandle.CursorOffsetY;
      tmpMargin.Right = 0;
      tmpMargin.Bottom = 0;
      xNomineeAmplitudeHandle.Type = type;
      xNomineeAmplitudeHandle.Show(tmpMargin, note, width, mevm.OneKeyHeight, current);
    }


    #endregion
  }
}
