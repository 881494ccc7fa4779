/*
 * Code-behind for the parameter lane under the piano roll. It draws one lane entry per part of the
 * active track: a bar per note for velocity and mouth, or breakpoints per controller for every
 * other parameter type. UpdateView receives change flags from MusicalEditorViewModel and rebuilds,
 * patches or redraws the lane, the grid, the dark layers outside the active part and the XSynth
 * labels. EditModePropertyChanged attaches a set of behaviours per tool. Public methods offer hit
 * tests, nominee previews of moves and drawn strokes, a drag rectangle, value guides and an inline
 * value editor. Brushes, the text box and the playhead exist only after OnLoaded has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
   /// <summary>
   ///     ParameterView.xaml の相互作用ロジック
   /// </summary>
   public partial class ParameterView : ViewBase
   {
      /// <summary>
      /// Shares MainViewModel's song-position property through AddOwner, so a binding on this view
      /// follows the same value. The default of -1 ticks lies before the song. Every change moves
      /// the playhead line through SongPositionPropertyChanged and MoveSongPosition.
      /// </summary>
      public static readonly DependencyProperty SongPositionProperty =
         MainViewModel.SongPositionProperty.AddOwner(
            typeof(ParameterView),
            new PropertyMetadata(
               (VSMAbsTick)(-1L),
               (d, e) => (d as ParameterView)?.SongPositionPropertyChanged()));

      /// <summary>
      /// Shares the musical editor's horizontal zoom property, with a default of 1.0. The callback
      /// only stretches what is already drawn. The real redraw comes through the HorizontalZoomed
      /// flag handled in UpdateView.
      /// </summary>
      public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
         MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
            typeof(ParameterView),
            new PropertyMetadata(
               1.0,
               (d, e) =>
               {
                  if (d is ParameterView parameterView)
                  {
                     // The new zoom is the factor applied directly as ScaleX. Example: a zoom of
                     // 2.0 shows every canvas at twice its drawn width until UpdateZoomChanged
                     // redraws.
                     double zoom = (double)e.NewValue;
                     // Any zoom other than 1.0 stretches the already drawn canvases as a quick
                     // preview. UpdateZoomChanged then redraws everything at the new zoom and
                     // resets ScaleX to 1, so the stretch lasts only until that redraw.
                     if (!zoom.Equals(1.0))
                     {
                        parameterView.scaleTransform.ScaleX = zoom;
                     }
                  }
               }));

      /// <summary>
      /// Shares the piano roll's edit-mode property, so both views switch tools together. The
      /// default is Arrow. Each change swaps the behaviour set in EditModePropertyChanged.
      /// </summary>
      public static readonly DependencyProperty EditModeProperty =
         PianorollView.EditModeProperty.AddOwner(
            typeof(ParameterView),
            new PropertyMetadata(
               EditModeME.Arrow,
               (d, e) => (d as ParameterView)?.EditModePropertyChanged()));
      /// <summary>
      /// Pixel offsets from the cursor to the top-left of the value guide and tooltip, applied
      /// before the label is kept inside the viewport. Example: a cursor at (100, 50) places the
      /// label at (114, 57).
      /// </summary>
      private const double ToolTipHorizontalOffset = 14;
      private const double ToolTipVerticalOffset = 7;
      /// <summary>
      /// The view height at which the control canvases were last fully drawn.
      /// UpdateControlParameterAreaSizeChanged divides the current height by it to stretch the old
      /// drawing. It stays 0 until the first draw, and 0 turns that stretch off.
      /// </summary>
      private double drawnCanvasHeight;
      /// <summary>
      /// Reused margin for the drag rectangle. Left and Top hold its corner, Right and Bottom are
      /// always 0, and the size goes into Width and Height.
      /// </summary>
      private Thickness rangeSelectionRectangleMargin;
      /// <summary>
      /// Scratch margin reused for both dark layers in UpdateOutsideActivePartLayer.
      /// </summary>
      private Thickness tmpThickness;

      /// <summary>
      /// The patterns and maximum lengths limit what may be typed for each parameter type.
      /// </summary>
      private readonly Regex PitchBendControlParameterRegex =
         new Regex(Design.Sequence.pitchBendControlParameterTextRegexPattern);

      private readonly Regex PitchBendSensControlParameterRegex =
         new Regex(Design.Sequence.pitchBendSensControlParameterTextRegexPattern);

      private readonly Regex ControlParameterS5AirRegex =
         new Regex(Design.Sequence.controlParameterS5AirTextRegexPattern);

      private readonly Regex ControlParameterPanRegex =
         new Regex(Design.Sequence.controlParameterPanTextRegexPattern);

      private readonly Regex ControlParameterRegex =
         new Regex(Design.Sequence.controlParameterTextRegexPattern);
      /// <summary>
      /// Brushes and pen are looked up and frozen once in OnLoaded. They are null until then, so
      /// anything drawn earlier gets null brushes.
      /// </summary>
      private Brush brushBackground;
      private Brush brushControl;
      private Brush brushControlSelected;
      private Brush brushNominee;
      private Pen penNominee;
      private Brush brushMeasure;
      private Brush brushBeat;
      private Brush brushBase;
      private Brush brushQuantize;
      /// <summary>
      /// The inline value editor, created in OnLoaded. SetEditableParameter checks it for null,
      /// because it does not exist before the view is loaded.
      /// </summary>
      private RegexTextBox parameterTextBox;

      /// <summary>
      /// One transform instance is shared by six canvases, so a single ScaleX or ScaleY change
      /// stretches all of them together. ScaleX previews a zoom change and ScaleY previews a resize
      /// of the area. The redraw paths set each back to 1.
      /// </summary>
      private readonly ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
      /// <summary>
      /// Moves the playhead line horizontally, so only X changes as the song plays and the line
      /// geometry stays the same.
      /// </summary>
      private readonly TranslateTransform songPosTranslate = new TranslateTransform(0.0, 0.0);
      /// <summary>
      /// The playhead line. It gets its geometry, style and transform in OnLoaded and is added to
      /// the guide canvas, which also makes it share the scale transform.
      /// </summary>
      private readonly Path pathSongPos = new Path();

      public ParameterView()
      {
         InitializeComponent();
         // Every canvas below is given the same transform object, not a copy. Changing
         // scaleTransform therefore affects all of them at once.
         xGuideCanvas.RenderTransform = scaleTransform;
         xBaseCanvas.RenderTransform = scaleTransform;
         xControlParameterInsideActiveTrackCanvas.RenderTransform = scaleTransform;
         xOutsideActivePartCanvas.RenderTransform = scaleTransform;
         xNomineeCanvas.RenderTransform = scaleTransform;
         xTempObjectCanvas.RenderTransform = scaleTransform;
         // Resource lookups and the creation of the text box wait for the Loaded event. OnLoaded
         // removes itself afterwards.
         Loaded += OnLoaded;
      }

      /// <summary>
      /// Points of the current pencil stroke, with X in ticks and Y already converted to a control
      /// value. UpdateDragPencilNominee keeps the list sorted by X and rebuilds the preview from
      /// it. UpdateDragLineNominee replaces it with one or two points.
      /// </summary>
      public List<Point> DragPoints { get; private set; } = new List<Point>();
      /// <summary>
      /// The last point the pencil added. (-1, -1) means no point yet, which skips the sweep that
      /// removes overwritten points in UpdateDragPencilNominee.
      /// </summary>
      public Point PrevDragPoint { get; set; } = new Point(-1, -1);

      /// <summary>
      /// When true, losing focus hides the text box and commits its value. SetEditableParameter and
      /// the text box's context-menu handlers set it to false to let one focus loss pass.
      /// OnTextBoxLostKeyboardFocus then sets it back to true.
      /// </summary>
      private bool hideWhenLostFocus = true;

      public VSMAbsTick SongPosition
      {
         get => (VSMAbsTick)GetValue(SongPositionProperty);
         set => SetValue(SongPositionProperty, value);
      }

      public double ViewCanvasHorizontalZoom
      {
         get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
         set => SetValue(ViewCanvasHorizontalZoomProperty, value);
      }

      /// <summary>
      /// Read from the view model on every access. Without a MusicalEditorViewModel as DataContext
      /// it reports Velocity, so the bar code paths are taken.
      /// </summary>
      public ControlParameterTypeEnum ControlParameterType
         => (DataContext as MusicalEditorViewModel)?.ControlParameterType ?? ControlParameterTypeEnum.Velocity;

      public EditModeME EditMode
      {
         get => (EditModeME)GetValue(EditModeProperty);
         set => SetValue(EditModeProperty, value);
      }

      /// <summary>
      /// Raised when Escape is pressed while the view has keyboard focus.
      /// </summary>
      public event ParameterViewHideToolGroupListEvent HideToolGroupList;

      /// <summary>
      /// Both helpers give null when the application's main window is not a MainWindow or has a
      /// different DataContext. DrawBaseCanvas stops in that case.
      /// </summary>
      private static MainWindow MainWin => Application.Current?.MainWindow as MainWindow;
      private static MainViewModel MainVM => MainWin?.DataContext as MainViewModel;

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         pathSongPos.Data = new LineGeometry();
         // The playhead's look comes from the SongPositionStyle resource. The cast gives null if
         // that resource is not a Style.
         pathSongPos.Style = FindResource("SongPositionStyle") as System.Windows.Style;
         pathSongPos.RenderTransform = songPosTranslate;
         pathSongPos.Name = "SongPos";
         // Added to the guide canvas, which uses the shared scale transform, so the playhead
         // stretches with the rest during a zoom preview.
         xGuideCanvas.Children.Add(pathSongPos);

         // Must be loaded from Resources ('this' - ParameterView), not MainWindow (application root).
         brushBackground = this.GetFreezedBrush("Brush_TrackViewBackground");
         brushControl = this.GetFreezedBrush("Brush_Parameter_Normal");
         brushControlSelected = this.GetFreezedBrush("Brush_Parameter_Selected");
         brushNominee = this.GetFreezedBrush("Brush_Parameter_Nominee");
         // The pen is built on the nominee brush and frozen, like the brushes. It draws the lines
         // between pencil and line nominees.
         penNominee = new Pen(brushNominee, 1.0).SafeFreeze();
         brushMeasure = this.GetFreezedBrush("Brush_MeasureLine");
         brushBeat = this.GetFreezedBrush("Brush_BeatLine");
         brushBase = this.GetFreezedBrush("Brush_Parameter_BaseLine");
         brushQuantize = this.GetFreezedBrush("Brush_GridLine");

         // The view-model event is subscribed only if DataContext already holds a
         // MusicalEditorViewModel at load time. A DataContext set later is not subscribed here.
         if (DataContext is MusicalEditorViewModel meVM)
         {
            meVM.UpdateViewEvent += UpdateView;
         }

         // The editor starts hidden with fixed colours and font size. Its focus handlers drive
         // selection and committing. SetEditableParameter later sets its pattern, length, target,
         // text and position.
         parameterTextBox = new RegexTextBox
         {
            Background = new SolidColorBrush(Colors.White),
            Foreground = new SolidColorBrush(Colors.Black),
            FontSize = Design.UI.ParameterTextBox.fontSize,
            Visibility = Visibility.Hidden,
            GotFocusHandler = OnTextBoxGotFocus,
            LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus,
            UseCreateMenu = true
         };
         // Placed on the guide canvas, so Canvas.SetLeft and SetTop in SetEditableParameter
         // position it in the same coordinates as the mouse points passed in.
         xGuideCanvas.Children.Add(parameterTextBox);

         // Opening the box's own context menu takes keyboard focus away. These two handlers clear
         // hideWhenLostFocus for that time, so the box neither hides nor commits while the menu is
         // open.
         parameterTextBox.ContextMenuOpening += OnParameterContextMenuOpening;
         parameterTextBox.ContextMenuClosing += OnParameterContextMenuClosing;

         // Unsubscribes so the brushes, the text box and the song-position line are created only
         // once, even if Loaded fires again.
         // Attaches the behaviors of the edit mode already set, as the property callback only runs
         // when the mode changes.
         EditModePropertyChanged();
         Loaded -= OnLoaded;
      }

      /// <summary>
      /// Runs when the view's context menu is about to open.
      /// </summary>
      private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         // Focuses the view before the menu opens and clears any temporary edit mode and quantize,
         // so menu commands act on normal settings.
         Keyboard.Focus(this);
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm != null)
         {
            vm.EditorMode?.ClearTemporarySettings();
            vm.ClearTemporaryQuantizeSettings();
         }
      }

      /// <summary>
      /// Escape raises HideToolGroupList, if anything is subscribed to it. Every other key is
      /// ignored here.
      /// </summary>
      private void OnKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Escape)
         {
            HideToolGroupList?.Invoke();
         }
      }

      /// <summary>
      /// Selects all of the box's text each time it gains focus, so typing replaces the shown
      /// value.
      /// </summary>
      private void OnTextBoxGotFocus(object sender)
      {
         if (!(sender is TextBox textBox))
         {
            return;
         }

         // Selection is deferred so that it runs after the focus click has placed the caret.
         // Otherwise that click would undo the selection.
         Dispatcher.InvokeAsync(() =>
         {
#pragma warning disable CS4014
            Task.Delay(0);
#pragma warning restore CS4014
            textBox.SelectAll();
         });
      }

      /// <summary>
      /// Commit path of the inline editor. It does nothing without a view model and sequence. While
      /// hideWhenLostFocus is set, it hides the box, writes the clamped typed value to the target's
      /// model object in one transaction, hides the tooltip and gives focus back to the view.
      /// </summary>
      private void OnTextBoxLostKeyboardFocus(object sender)
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.VSMSequence != null))
         {
            return;
         }

         if (!(sender is TextBox textBox))
         {
            return;
         }

         if (hideWhenLostFocus)
         {
            textBox.Visibility = Visibility.Hidden;

            // Editing is committed only when the box was not cancelled. Non-numeric text is
            // dropped silently.
            if (parameterTextBox?.IsCancelled == false)
            {
               // A target that is not a ControlParameter returns here, before the tooltip is
               // hidden and focus is given back.
               if (!(parameterTextBox.Target is ControlParameter ctrl))
               {
                  return;
               }

               if (int.TryParse(parameterTextBox.Text, out int value))
               {
                  // Typed text is clamped to the parameter's range. Example: 200 becomes 127 when
                  // the maximum is 127. An unchanged value opens no transaction.
                  value = Math.Min(ctrl.Maximum, Math.Max(ctrl.Minimum, value));
                  if (value != ctrl.Value)
                  {
                     // All writes happen inside one Transaction on the sequence, which is disposed
                     // when the block ends. Branches that cannot write set Result to false.
                     using (Transaction transaction = new Transaction(vm.VSMSequence))
                     {
                        if (ctrl is BreakPoint breakPoint && breakPoint.Controller != null)
                        {
                           // A breakpoint is written through its model controller, not through the
                           // on-screen BreakPoint. The lane updates when the model reports the
                           // change.
                           breakPoint.Controller.Value = value;
                        }
                        else if (ctrl is Bar bar && bar.Note != null)
                        {
                           if (ControlParameterType == ControlParameterTypeEnum.Velocity)
                           {
                              // Velocity is written straight onto the note. Result is left as it
                              // is in this branch.
                              bar.Note.NoteVelocity = value;
                           }
                           else if (ControlParameterType == ControlParameterTypeEnum.Mouth)
                           {
                              // Mouth opening lives in the note's expression. The expression is
                              // read, changed and written back whole, and the bool from
                              // SetNoteExpression becomes the transaction's Result.
                              VSMNoteExpression expression = bar.Note.GetNoteExpression();
                              expression.Opening = value;
                              transaction.Result = bar.Note.SetNoteExpression(expression);
                           }
                           else
                           {
                              // Setting Result to false leaves nothing changed when the type is
                              // neither velocity nor mouth.
                              transaction.Result = false;
                           }
                        }
                        else
                        {
                           transaction.Result = false;
                        }
                     }
                  }
               }
            }

            xToolTip.Visibility = Visibility.Hidden;
            Keyboard.Focus(this);
         }
         else
         {
            // The flag skips exactly one focus loss, from re-targeting the box or from its own
            // context menu, and is then reset.
            hideWhenLostFocus = true;
         }
      }

      /// <summary>
      /// Applies the secondary voice bank chosen in the XSynth combo box to the active part.
      /// </summary>
      private void OnXSynthSecondaryVoiceBankComboBoxSelectionChanged(
         object sender, SelectionChangedEventArgs e)
      {
         // The combo items are key/value pairs whose Value is compared with the part's bank
         // CompID. Without an active part, sequence or pair item, nothing happens.
         if (!(DataContext is MusicalEditorViewModel vm && vm.ActivePart is WIVSMMidiPart part
               && vm.VSMSequence is WIVSMSequence sequence
               && (sender as FlatComboBox)?.SelectedItem is KeyValuePair<string, string> bankPair))
         {
            return;
         }

         string value = bankPair.Value;
         // A missing secondary bank compares as an empty ID. Reselecting the current bank opens no
         // transaction.
         string prevValue = part.SecondaryVoiceBank()?.CompID ?? string.Empty;
         if (value == prevValue)
         {
            return;
         }

         using (Transaction transaction = new Transaction(sequence))
         {
            // SetSecondaryVoiceBankID's return value becomes the transaction's Result.
            transaction.Result = part.SetSecondaryVoiceBankID(value);
         }
      }

      private void OnDropDownClosed(object sender, EventArgs e)
      {
         // Returns keyboard focus to the view, so Escape and other keys keep reaching OnKeyDown
         // after the drop-down closes.
         Keyboard.Focus(this);
      }

      /// <summary>
      /// Shows the inline editor for a parameter near the mouse point, kept inside the parameter
      /// viewport. A null parameter instead removes focus from a focused box, which hides it and
      /// commits its value through OnTextBoxLostKeyboardFocus. Nothing happens before the box
      /// exists or without a viewport.
      /// </summary>
      public void SetEditableParameter(
         ControlParameter parameter,
         Point mousePoint)
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ParameterViewer != null
               && parameterTextBox != null))
         {
            return;
         }

         if (parameter != null)
         {
            if (parameterTextBox.IsFocused)
            {
               // The box is already focused when it is moved to another point. Its pending focus
               // loss must not hide it or commit its old value.
               hideWhenLostFocus = false;
            }

            // Each parameter type gets its own input pattern and maximum length. Exciter,
            // Character and S5Character share the pan pattern. Every type not listed uses the
            // general control pattern.
            switch (ControlParameterType)
            {
               case ControlParameterTypeEnum.PitchBend:
                  parameterTextBox.Regex = PitchBendControlParameterRegex;
                  parameterTextBox.MaxLength = Design.Sequence.maxPitchBendControlParameterTextLength;
                  break;
               case ControlParameterTypeEnum.PitchBendSensitivity:
                  parameterTextBox.Regex = PitchBendSensControlParameterRegex;
                  parameterTextBox.MaxLength = Design.Sequence.maxPitchBendSensControlParameterTextLength;
                  break;
               case ControlParameterTypeEnum.Exciter:
               case ControlParameterTypeEnum.Character:
               case ControlParameterTypeEnum.S5Character:
                  parameterTextBox.Regex = ControlParameterPanRegex;
                  parameterTextBox.MaxLength = Design.Sequence.maxControlParameterPanTextLength;
                  break;
               case ControlParameterTypeEnum.S5Air:
                  parameterTextBox.Regex = ControlParameterS5AirRegex;
                  parameterTextBox.MaxLength = Design.Sequence.maxControlParameterS5AirTextLength;
                  break;
               default:
                  parameterTextBox.Regex = ControlParameterRegex;
                  parameterTextBox.MaxLength = Design.Sequence.maxControlParameterTextLength;
                  break;
            }

            parameterTextBox.Target = parameter;
            // The value is shown rounded to a whole number with the format "0".
            parameterTextBox.Text = $"{parameter.Value:0}";
            parameterTextBox.Width = Design.UI.ParameterTextBox.width;
            parameterTextBox.Height = Design.UI.ParameterTextBox.height;
            // The box starts at the cursor plus fixed offsets. The checks below first pull it
            // inside the top and bottom, then the left, and flip it to the left side when it runs
            // past the right edge.
            double left = mousePoint.X + Design.UI.ParameterTextBox.horizontalOffset;
            double top = mousePoint.Y + Design.UI.ParameterTextBox.verticalOffset;
            Rect viewportRect = vm.ParameterViewer.ViewportRect();
            // If the box is taller than the viewport, the bottom check below wins, because it runs
            // after the top check.
            if (top < viewportRect.Top)
            {
               top = viewportRect.Top;
            }

            if (top + Design.UI.ParameterTextBox.height > viewportRect.Bottom)
            {
               top = viewportRect.Bottom - Design.UI.ParameterTextBox.height;
            }

            if (left < viewportRect.Left)
            {
               left = viewportRect.Left;
            }

            if (left + Design.UI.ParameterTextBox.width > viewportRect.Right)
            {
               // When the box would run off the right edge, it flips to the left of the cursor
               // instead of being clamped.
               left = mousePoint.X - Design.UI.ParameterTextBox.width
                     - Design.UI.ParameterTextBox.horizontalOffset;
            }

            // Canvas coordinates here are those of xGuideCanvas, the box's parent.
            Canvas.SetTop(parameterTextBox, top);
            Canvas.SetLeft(parameterTextBox, left);
            parameterTextBox.Visibility = Visibility.Visible;
            // Focus is deferred until the box is visible and laid out, so the GotFocus handler's
            // SelectAll applies to the new text.
            Dispatcher.BeginInvoke((Action)(() =>
            {
               // To set the selection of text in text box at once, setting Visibility and Focus at(in?) separate thread.
               parameterTextBox.Focus();
            }));
         }
         else
         {
            // Only a focused box needs work. Clearing keyboard focus raises its lost-focus
            // handler, which commits and hides it. An unfocused box is left as it is.
            if (parameterTextBox.IsFocused)
            {
               Keyboard.ClearFocus();
            }
         }
      }

      /// <summary>
      /// Opening the box's context menu takes focus. The flag keeps that focus loss from hiding the
      /// box or committing.
      /// </summary>
      private void OnParameterContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         hideWhenLostFocus = false;
      }

      private void OnParameterContextMenuClosing(object sender, ContextMenuEventArgs e)
      {
         hideWhenLostFocus = true;
      }

      /// <summary>
      /// Hit test under the current parameter type. Velocity and mouth search bars, and every other
      /// type searches breakpoints. The result is null when nothing is hit.
      /// </summary>
      public ControlParameter FindControlParameter(Point pt)
      {
         switch (ControlParameterType)
         {
            case ControlParameterTypeEnum.Velocity:
            case ControlParameterTypeEnum.Mouth:
               return FindBarParameter(pt);

            default:
               return FindBreakPointParameter(pt);
         }
      }

      /// <summary>
      /// Returns the first breakpoint whose IsHit accepts the point, searching parts in list order
      /// and then each part's controls in order. Bars are skipped. The result is null without a
      /// view model, list or hit.
      /// </summary>
      public BreakPoint FindBreakPointParameter(Point pt)
      {
         if (DataContext is MusicalEditorViewModel vm
             && xUIControlParameters.ControlParameters is List<UIControlParameter> uiCtrls)
         {
            for (int i = 0; i < uiCtrls.Count; ++i)
            {
               List<ControlParameter> ctrls = uiCtrls[i].Ctrls;
               if (ctrls != null && ctrls.Count != 0)
               {
                  for (int j = 0; j < ctrls.Count; ++j)
                  {
                     if (ctrls[j] is BreakPoint breakPoint && breakPoint.IsHit(vm, pt, vm.ViewHeight))
                     {
                        return breakPoint;
                     }
                  }
               }
            }
         }

         return null;
      }

      /// <summary>
      /// The same search as FindBreakPointParameter, but it considers bars only and returns the
      /// first hit.
      /// </summary>
      public Bar FindBarParameter(Point pt)
      {
         if (DataContext is MusicalEditorViewModel vm
             && xUIControlParameters.ControlParameters is List<UIControlParameter> uiCtrls)
         {
            for (int i = 0; i < uiCtrls.Count; ++i)
            {
               List<ControlParameter> ctrls = uiCtrls[i].Ctrls;
               if (ctrls != null && ctrls.Count != 0)
               {
                  for (int j = 0; j < ctrls.Count; ++j)
                  {
                     if (ctrls[j] is Bar bar && bar.IsHit(vm, pt, vm.ViewHeight))
                     {
                        return bar;
                     }
                  }
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Moves the current nominee preview to follow the cursor during a drag. Bars move by the raw
      /// vertical pixel distance from ptStart. Breakpoints move by a tick offset, quantized if
      /// needed and kept at or after tick 0, and by a value offset, both measured against
      /// targetCtrl. The offsets applied to breakpoints are returned through the ref parameters,
      /// which are left unchanged for bars.
      /// </summary>
      public void UpdateMoveNominee(
         Point pt,
         Point ptStart,
         ControlParameter targetCtrl,
         ref VSMRelTick horizontalOffset,
         ref int verticalOffset)
      {
         if (targetCtrl == null)
         {
            return;
         }

         if (!(DataContext is MusicalEditorViewModel vm && vm.VSMSequence is WIVSMSequence seq))
         {
            return;
         }

         if (!(xUINomineeControlParameters.ControlParameters is List<UINomineeControlParameter>
                  uiNomineeCtrls)
             || uiNomineeCtrls.Count == 0)
         {
            return;
         }

         // The value range for clamping breakpoint nominees. Bar nominees use 0..ViewHeight
         // instead.
         int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);
         // The value offset is measured against the grabbed control, so every selected breakpoint
         // moves by the same amount.
         int valueOffset = ConvertViewPointToControlParameterValue(pt.Y) - targetCtrl.Value;
         for (int i = 0; i < uiNomineeCtrls.Count; ++i)
         {
            // One nominee group per part, all moved by the same offsets.
            List<ControlParameter> ctrls = uiNomineeCtrls[i]?.Ctrls;
            if (ctrls != null && ctrls.Count != 0)
            {
               if (ControlParameterType == ControlParameterTypeEnum.Velocity
                  || ControlParameterType == ControlParameterTypeEnum.Mouth)
               {
                  // Bar nominees hold values in view pixels, not in velocity or mouth units, so
                  // the raw pixel difference is added. The result is then clamped to
                  // 0..ViewHeight.
                  int verticalDiff = (int)(ptStart.Y - pt.Y);
                  if (verticalDiff != 0)
                  {
                     for (int j = 0; j < ctrls.Count; ++j)
                     {
                        if (ctrls[j] is NomineeBar nomineeBar)
                        {
                           // Every call starts again from OriginalValue, so repeated calls do not
                           // add up. Example: ptStart.Y 200 and pt.Y 150 give +50 pixels, so a bar
                           // at 80 becomes 130.
                           nomineeBar.Value = nomineeBar.OriginalValue + verticalDiff;
                           nomineeBar.Value = Math.Min(
                              (int)nomineeBar.ViewHeight,
                              Math.Max(0, nomineeBar.Value));
                        }
                     }
                  }
               }
               else
               {
                  // The following two if-statements can't be swapped.
                  // Because the Controller check must be followed by checking whether targetCtrl is in the selection.
                  if (!(targetCtrl is BreakPoint targetBreakPoint && targetBreakPoint.Controller?.Parent != null))
                  {
                     continue;
                  }

                  if (!(ctrls[0] is NomineeBreakPoint nomineeFirstBreakPoint && nomineeFirstBreakPoint.Controller != null))
                  {
                     continue;
                  }

                  // The grabbed breakpoint's current absolute tick. All horizontal offsets are
                  // measured from it.
                  VSMAbsTick prevPosTick = targetBreakPoint.Controller.AbsPosTick;

                  // The cursor x is turned into a tick without snapping and floored at 0. Snapping
                  // happens below, when quantize is on.
                  VSMAbsTick posTick = vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None);
                  posTick = VSMAbsTick.Max(posTick, VSMAbsTick.Zero);
                  VSMAbsTick quantized;
                  if (vm.Quantize != QuantizeTypeEnum.Off)
                  {
                     // While a temporary quantize is active, the grid saved in PrevQuantizeType is
                     // used instead of the current Quantize value.
                     QuantizeTypeEnum quantizeType = vm.IsTemporaryQuantize ? vm.PrevQuantizeType : vm.Quantize;
                     VSMAbsTick quantUpPosTick = seq.GetQuantizedTick(
                        posTick, QuantizeStrategy.Nearest, quantizeType);
                     VSMAbsTick quantDownPosTick = seq.GetQuantizedTick(
                        prevPosTick, QuantizeStrategy.Down, quantizeType);
                     VSMRelTick diff = prevPosTick - quantDownPosTick;
                     VSMAbsTick quantUpPlusDiffTick = seq.GetQuantizedTick(
                        posTick, QuantizeStrategy.Down, quantizeType) + diff;
                     // Two candidates are compared: the grid line nearest the cursor, and the grid
                     // line below the cursor plus the dragged point's original offset from its own
                     // grid line. The closer one wins, so an off-grid point can keep its offset.
                     // Example: grid 480, original tick 500 (offset 20), cursor at 1000. The
                     // nearest line is 960 (40 away) and 960 + 20 = 980 (20 away), so 980 is used.
                     quantized = Math.Abs(quantUpPosTick.Value - posTick.Value) <= Math.Abs(quantUpPlusDiffTick.Value - posTick.Value)
                        ? quantUpPosTick : quantUpPlusDiffTick;
                  }
                  else
                  {
                     quantized = posTick;
                  }

                  // The distance that moves the grabbed point onto the chosen tick. Every other
                  // nominee gets the same shift.
                  VSMRelTick tickOffset = quantized - prevPosTick;
                  // Shrinks the offset so the first nominee never moves before tick 0. Example:
                  // first at 100 with offset -150 becomes offset -100.
                  if (nomineeFirstBreakPoint.Controller.AbsPosTick + tickOffset < 0L)
                  {
                     tickOffset = tickOffset.Value - (nomineeFirstBreakPoint.Controller.AbsPosTick.Value + tickOffset.Value);
                  }

                  // When neither offset changes anything, the nominees keep their current
                  // positions.
                  if (tickOffset != 0L || 0 != valueOffset)
                  {
                     for (int j = 0; j < ctrls.Count; ++j)
                     {
                        if (ctrls[j] is NomineeBreakPoint breakPoint)
                        {
                           // Position and value are both taken from the stored originals, so the
                           // preview always shows the total move from the drag start.
                           breakPoint.RelPosTick = breakPoint.OriginalRelPosTick + tickOffset;
                           breakPoint.Value = breakPoint.OriginalValue + valueOffset;
                           // Values are kept within the type's minimum and maximum. Example: with
                           // 0..127, an original of 120 plus an offset of 20 gives 127.
                           breakPoint.Value = breakPoint.Value < minimum ? minimum : breakPoint.Value > maximum ? maximum : breakPoint.Value;
                        }
                     }
                  }

                  // The applied offsets are returned to the caller for committing the move. They
                  // are written even when zero.
                  horizontalOffset = tickOffset;
                  verticalOffset = valueOffset;
               }
            }
         }

         // The nominee layer is redrawn on every call, even when nothing moved.
         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// When notes are dragged in the piano roll, this builds breakpoint nominees for the selected
      /// controllers near the view, so the controllers can follow the notes through
      /// UpdateDragNomineeWithNote. Bar types return at once. Without a piano-roll viewer or
      /// control list, nothing is built.
      /// </summary>
      public void CreateDragNomineeWithNote()
      {
         if (ControlParameterType == ControlParameterTypeEnum.Velocity
            || ControlParameterType == ControlParameterTypeEnum.Mouth)
         {
            return;
         }

         if (!(DataContext is MusicalEditorViewModel vm && vm.PianorollViewer is ZoomScrollViewer pianorollVSV))
         {
            return;
         }

         // The nominee range spans from one viewport width left of the visible area to two widths
         // right of its left edge. Points just off screen therefore move along with the drag.
         VSMAbsTick viewMinTick = vm.CalcViewPositionToTick(pianorollVSV.HorizontalOffset - pianorollVSV.ViewportWidth, QuantizeStrategy.Down);
         VSMAbsTick viewMaxTick = vm.CalcViewPositionToTick(pianorollVSV.HorizontalOffset + pianorollVSV.ViewportWidth * 2, QuantizeStrategy.Down);

         // Nominees store DrawHeight as their view height, the height the controls are drawn at.
         double viewHeight = vm.DrawHeight;
         // These four locals are declared outside the part loop, so the first-selected check, the
         // previous controller and the trailing target all carry over from one part to the next.
         bool isNominieeOriginal = true;
         bool setTargetCtrl = false;
         WIVSMMidiController prevController = null;
         NomineeBreakPoint targetCtrl = null;

         int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);
         VSMControllerType vsmControlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(ControlParameterType);
         if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters))
         {
            return;
         }

         for (int i = 0; i < uiControlParameters.Count; ++i)
         {
            WIVSMMidiPart part = uiControlParameters[i]?.Part;
            if (part == null)
            {
               continue;
            }

            List<ControlParameter> ctrls = uiControlParameters[i]?.Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
               continue;
            }

            // A fresh group is made for every part that has controls, and it uses the normal
            // control brush.
            UINomineeControlParameter uiNomineeControlParameter
               = new UINomineeControlParameter { Part = part, BrushControl = brushControl };

            // Controllers are read by index. The early break past the range assumes they come in
            // tick order.
            ulong numCtrlParam = part.GetNumController(vsmControlType);
            for (ulong j = 0; j < numCtrlParam; ++j)
            {
               WIVSMMidiController ctrlParam = part.GetController(vsmControlType, j);
               if (ctrlParam == null)
               {
                  continue;
               }

               // Remembers the last controller before the range, so a selected neighbour just left
               // of the range can be added as a nominee later.
               if (part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value < viewMinTick)
               {
                  prevController = ctrlParam;
                  continue;
               }

               // The first controller past the range ends the scan. If it is selected, it is kept
               // as a trailing nominee, so the line to it is drawn while dragging.
               if (/* view max > ctrl param's pos */viewMaxTick < part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value)
               {
                  if (!ctrlParam.Selected)
                  {
                     break;
                  }

                  // The trailing nominee has the same shape as the selected ones: its current and
                  // original values and positions are equal until a drag moves it.
                  NomineeBreakPoint targetNomineeBreakPoint = new NomineeBreakPoint
                  {
                     Controller = ctrlParam,
                     RelPosTick = (VSMRelTick)(part.AbsPosTick.Value + ctrlParam.RelPosTick.Value),
                     OriginalRelPosTick = (VSMRelTick)(part.AbsPosTick.Value + ctrlParam.RelPosTick.Value),
                     Value = ctrlParam.Value,
                     OriginalValue = ctrlParam.Value,
                     Minimum = minimum,
                     Maximum = maximum,
                     ViewHeight = viewHeight
                  };

                  // The trailing nominee is kept and appended after the loop, so it always ends
                  // the group.
                  targetCtrl = targetNomineeBreakPoint;
                  setTargetCtrl = true;
                  break;
               }

               if (ctrlParam.Selected)
               {
                  if (isNominieeOriginal)
                  {
                     isNominieeOriginal = false;

                     // Counts selected controls in the view model, not only those in range.
                     int selectedCtrlParamCount = vm.GetNumSelectedControlParameter();
                     // The previous controller is added only when more than one point is selected.
                     // This keeps a single selected point's drag from pulling in its neighbour.
                     if (prevController != null && prevController.Selected && 1 < selectedCtrlParamCount)
                     {
                        NomineeBreakPoint prevNomineeBreakPoint
                           = new NomineeBreakPoint
                           {
                              Controller = prevController,
                              RelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + prevController.RelPosTick.Value),
                              OriginalRelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + prevController.RelPosTick.Value),
                              Value = prevController.Value,
                              OriginalValue = prevController.Value,
                              Minimum = minimum,
                              Maximum = maximum,
                              ViewHeight = viewHeight
                           };

                        uiNomineeControlParameter.Ctrls.Add(prevNomineeBreakPoint);
                     }
                  }

                  // Each selected controller in range becomes a nominee that starts at its own
                  // tick and value, with both stored again as originals for later offsets.
                  NomineeBreakPoint nomineeBreakPoint = new NomineeBreakPoint
                  {
                     Controller = ctrlParam,
                     RelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value),
                     OriginalRelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value),
                     Value = ctrlParam.Value,
                     OriginalValue = ctrlParam.Value,
                     Minimum = minimum,
                     Maximum = maximum,
                     ViewHeight = viewHeight
                  };

                  uiNomineeControlParameter.Ctrls.Add(nomineeBreakPoint);
                  // Holds the last nominee added. It is appended again after the loop only when
                  // setTargetCtrl is true.
                  targetCtrl = nomineeBreakPoint;
               }
            }

            // The trailing out-of-range nominee is appended last, so the list stays in tick order.
            if (setTargetCtrl && targetCtrl != null)
            {
               uiNomineeControlParameter.Ctrls.Add(targetCtrl);
            }

            // The group is added even when it holds no nominees.
            xUINomineeControlParameters.ControlParameters.Add(uiNomineeControlParameter);
         }
      }

      /// <summary>
      /// Shifts every breakpoint nominee by a tick offset from its original position, while notes
      /// are dragged. Values stay as they are. An offset of 0, a bar type or no nominees returns at
      /// once, and the layer is not redrawn then.
      /// </summary>
      public void UpdateDragNomineeWithNote(VSMRelTick offset)
      {
         if (offset == 0L)
         {
            return;
         }

         if (ControlParameterType == ControlParameterTypeEnum.Velocity
            || ControlParameterType == ControlParameterTypeEnum.Mouth
            || !(DataContext is MusicalEditorViewModel))
         {
            return;
         }

         if (!(xUINomineeControlParameters.ControlParameters is List<UINomineeControlParameter>
                  uiNomineeControlParameters)
             || uiNomineeControlParameters.Count == 0)
         {
            return;
         }

         for (int i = 0; i < uiNomineeControlParameters.Count; ++i)
         {
            List<ControlParameter> ctrls = uiNomineeControlParameters[i]?.Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
               continue;
            }

            for (int j = 0; j < ctrls.Count; ++j)
            {
               if (ctrls[j] is NomineeBreakPoint nomineeBreakPoint)
               {
                  nomineeBreakPoint.RelPosTick = nomineeBreakPoint.OriginalRelPosTick + offset;
               }
            }
         }

         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Extends the pencil stroke by one point and rebuilds its preview. The point's X is kept
      /// within the part's tick range, and its Y is turned into a control value. Earlier points
      /// that the stroke has passed over are removed, and the preview is made from the sorted
      /// DragPoints.
      /// </summary>
      public void UpdateDragPencilNominee(WIVSMMidiPart part, Point ptInsert)
      {
         if (!(DataContext is MusicalEditorViewModel vm) || part == null)
         {
            return;
         }

         // Only Y is converted here. X is compared with the part's ticks below, so callers pass it
         // already in ticks.
         ptInsert.Y = ConvertViewPointToControlParameterValue(ptInsert.Y);

         long minTick = part.AbsPosTick.Value;
         long maxTick = part.AbsEndTick.Value;
         if (ptInsert.X < minTick)
         {
            ptInsert.X = minTick;
         }
         else if (maxTick < ptInsert.X)
         {
            ptInsert.X = maxTick;
         }

         // The sweep needs a previous point. Example: previous x 100, new x 300 and stored points
         // at 150, 250 and 300 remove all three, then 300 is added again.
         if (PrevDragPoint.X != -1)
         {
            if (PrevDragPoint.Y != -1)
            {
               // Removes the earlier drag points that lie between the previous and the current x,
               // in the direction of travel. A sweep back over a span replaces its values instead
               // of piling up points. At the same x, the old point at that x is replaced.
               if (DragPoints.Count != 0)
                  for (int i = DragPoints.Count - 1; 0 <= i; --i)
                  {
                  if (PrevDragPoint.X < ptInsert.X)
                  {
                     if (PrevDragPoint.X < DragPoints[i].X)
                     {
                        if (DragPoints[i].X <= ptInsert.X)
                        {
                           DragPoints.RemoveAt(i);
                        }
                     }
                  }
                  else if (ptInsert.X < PrevDragPoint.X)
                  {
                     if (ptInsert.X <= DragPoints[i].X)
                     {
                        if (DragPoints[i].X < PrevDragPoint.X)
                        {
                           DragPoints.RemoveAt(i);
                        }
                     }
                  }
                  else if (PrevDragPoint.X == ptInsert.X)
                  {
                     if (ptInsert.X == DragPoints[i].X)
                     {
                        DragPoints.RemoveAt(i);
                     }
                  }
               }
            }
         }

         // The new point is added, the list is sorted by tick, and the point becomes the previous
         // one for the next call.
         DragPoints.Add(ptInsert);
         DragPoints.Sort((a, b) => (int)(a.X - b.X));
         PrevDragPoint = ptInsert;

         // The whole preview is rebuilt on every call, so the nominee layer shows only this
         // stroke.
         ClearNominees();

         UINomineeControlParameter nominee
            = new UINomineeControlParameter { Part = part, BrushControl = brushNominee, PenControl = penNominee };

         int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);

         NomineeBreakPoint prevNomineeBreakPoint = null;
         // These nominees have no Controller, because they are new points not yet in the model.
         // Their positions are absolute ticks taken from DragPoints.
         for (int i = 0; i < DragPoints.Count; ++i)
         {
            NomineeBreakPoint nomineeBreakPoint =
               new NomineeBreakPoint
               {
                  RelPosTick = (VSMRelTick)(long)DragPoints[i].X,
                  Value = (int)DragPoints[i].Y,
                  Minimum = minimum,
                  Maximum = maximum,
                  ViewHeight = vm.ViewHeight
               };

            if (prevNomineeBreakPoint == null)
            {
               nominee.Ctrls.Add(nomineeBreakPoint);
            }
            else
            {
               // Skips a point whose value equals the previous point's value, so flat runs
               // collapse to their first point.
               if (prevNomineeBreakPoint.Value != nomineeBreakPoint.Value)
               {
                  nominee.Ctrls.Add(nomineeBreakPoint);
               }
            }

            prevNomineeBreakPoint = nomineeBreakPoint;
         }

         xUINomineeControlParameters.ControlParameters.Add(nominee);
         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Builds the line tool's preview as a straight segment of at most two nominees. The end is
      /// clipped to the part's tick range with its y interpolated, then both ends are turned into
      /// control values. DragPoints is replaced with these points.
      /// </summary>
      public void UpdateDragLineNominee(
         WIVSMMidiPart part, long startTick, double startY, long endTick, double endY)
      {
         if (!(DataContext is MusicalEditorViewModel vm) || part == null)
         {
            return;
         }

         long minTick = part.AbsPosTick.Value;
         long maxTick = part.AbsEndTick.Value;
         if (endTick < minTick)
         {
            // When the end lies outside the part, it is moved to the part boundary, and its y is
            // linearly interpolated along the line. Example: start (0, 100) and end (200, 0) with
            // the part ending at 100 give y 50.
            endY = (int)(startY + (endY - startY) * (minTick - startTick) / (endTick - startTick));
            endTick = minTick;
         }
         else if (maxTick < endTick)
         {
            endY = (int)(startY + (endY - startY) * (maxTick - startTick) / (endTick - startTick));
            endTick = maxTick;
         }

         // Conversion happens after clipping, so a clipped end gets the value at the part
         // boundary.
         int startValue = ConvertViewPointToControlParameterValue(startY);
         int endValue = ConvertViewPointToControlParameterValue(endY);

         // The line tool never keeps earlier points. Every call starts a new DragPoints list.
         DragPoints.Clear();
         DragPoints.Add(new Point(startTick, startValue));
         // When the start and end are at the same tick, only one point is made.
         if (startTick != endTick)
         {
            DragPoints.Add(new Point(endTick, endValue));
            DragPoints.Sort((a, b) => (int)(a.X - b.X));
         }

         ClearNominees();

         UINomineeControlParameter nominee
            = new UINomineeControlParameter { Part = part, BrushControl = brushNominee, PenControl = penNominee };

         int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);

         for (int i = 0; i < DragPoints.Count; ++i)
         {
            NomineeBreakPoint nomineeBreakPoint =
               new NomineeBreakPoint
               {
                  RelPosTick = (VSMRelTick)(long)DragPoints[i].X,
                  Value = (int)DragPoints[i].Y,
                  Minimum = minimum,
                  Maximum = maximum,
                  ViewHeight = vm.ViewHeight
               };

            nominee.Ctrls.Add(nomineeBreakPoint);
         }

         xUINomineeControlParameters.ControlParameters.Add(nominee);
         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Builds the nominee set for an arrow-tool move of the grabbed control. For a bar, every
      /// selected bar in every part becomes a pixel-valued NomineeBar. For a breakpoint, the
      /// selected controllers near the view are gathered as in CreateDragNomineeWithNote. It
      /// returns true once a set is built, even an empty one, and false on missing prerequisites or
      /// another control type.
      /// </summary>
      public bool CreateMoveNominee(
         ControlParameter draggingControlParameter, 
         ref ControlParameter draggingNominieeControlParameter)
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.PianorollViewer is ZoomScrollViewer pianorollVSV))
         {
            return false;
         }

         if (draggingControlParameter == null)
         {
            return false;
         }

         // The range runs from one viewport width left of the piano roll's scroll offset to two
         // widths right of it, as in CreateDragNomineeWithNote.
         VSMAbsTick viewMinTick
            = vm.CalcViewPositionToTick(
               pianorollVSV.HorizontalOffset - pianorollVSV.ViewportWidth,
               QuantizeStrategy.Down);
         VSMAbsTick viewMaxTick
            = vm.CalcViewPositionToTick(
               pianorollVSV.HorizontalOffset + pianorollVSV.ViewportWidth * 2,
               QuantizeStrategy.Down);

         double viewHeight = vm.DrawHeight;
         // Bars and breakpoints build different nominee sets. Any other control type returns
         // false.
         if (draggingControlParameter is Bar)
         {
            Brush nomineeBrush = brushNominee;
            if (nomineeBrush == null)
            {
               return false;
            }

            if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters))
            {
               return false;
            }

            for (int i = 0; i < uiControlParameters.Count; ++i)
            {
               WIVSMMidiPart part = uiControlParameters[i]?.Part;
               if (part == null)
               {
                  continue;
               }

               List<ControlParameter> ctrls = uiControlParameters[i]?.Ctrls;
               if (ctrls == null || ctrls.Count == 0)
               {
                  continue;
               }

               UINomineeControlParameter uiNomineeControlParameter
                  = new UINomineeControlParameter { Part = part, BrushControl = nomineeBrush };

               for (int j = 0; j < ctrls.Count; ++j)
               {
                  if (ctrls[j] is Bar bar)
                  {
                     if (!bar.IsSelected)
                     {
                        continue;
                     }

                     WIVSMNote note = bar.Note;
                     if (note == null)
                     {
                        continue;
                     }

                     // Bar nominees hold pixel heights, not model values. Example: with a view
                     // height twice the maximum velocity, a velocity of 64 becomes 128 pixels.
                     // Minimum and Maximum are set to 0 and the view height to match.
                     NomineeBar nomineeBar = new NomineeBar
                     {
                        Note = note,
                        RelPosTick = (VSMRelTick)(part.AbsPosTick.Value + bar.Note.RelPosTick.Value),
                        Value = (int)((ControlParameterType == ControlParameterTypeEnum.Velocity)
                           ? (bar.Note.NoteVelocity * (viewHeight / (double)WIVSMNote.MaxVelocity))
                           : (bar.Note.GetNoteExpression().Opening * (viewHeight / (double)WIVSMNote.MaxMouth))),
                        OriginalValue =  (int)((ControlParameterType == ControlParameterTypeEnum.Velocity)
                           ? (bar.Note.NoteVelocity * (viewHeight / (double)WIVSMNote.MaxVelocity))
                           : (bar.Note.GetNoteExpression().Opening * (viewHeight / (double)WIVSMNote.MaxMouth))),
                        Minimum = 0,
                        Maximum = (int)viewHeight,
                        ViewHeight = viewHeight
                     };

                     uiNomineeControlParameter.Ctrls.Add(nomineeBar);

                     // Marks which nominee follows the cursor, so the guide and the move logic
                     // read the grabbed bar.
                     if (bar.Equals(draggingControlParameter))
                     {
                        draggingNominieeControlParameter = nomineeBar;
                     }
                  }
               }

               xUINomineeControlParameters.ControlParameters.Add(uiNomineeControlParameter);
            }
         }
         else if (draggingControlParameter is BreakPoint)
         {
            BreakPoint breakPoint = draggingControlParameter as BreakPoint;
            if (breakPoint?.Controller == null)
            {
               return false;
            }

            // The same state as in CreateDragNomineeWithNote, declared outside the part loop.
            bool isNominieeOriginal = true;
            bool setTargetCtrl = false;
            WIVSMMidiController prevController = null;
            NomineeBreakPoint targetCtrl = null;

            int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
            int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);
            VSMControllerType vsmControlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(ControlParameterType);
            if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiCtrls))
            {
               return false;
            }

            for (int i = 0; i < uiCtrls.Count; ++i)
            {
               WIVSMMidiPart part = uiCtrls[i]?.Part;
               if (part == null)
               {
                  continue;
               }

               List<ControlParameter> ctrls = uiCtrls[i]?.Ctrls;
               if (ctrls == null || ctrls.Count == 0)
               {
                  continue;
               }

               UINomineeControlParameter uiNomineeControlParameter
                  = new UINomineeControlParameter { Part = part, BrushControl = brushControl };

               ulong numCtrlParam = part.GetNumController(vsmControlType);
               for (ulong j = 0; j < numCtrlParam; ++j)
               {
                  WIVSMMidiController ctrlParam = part.GetController(vsmControlType, j);
                  if (ctrlParam == null)
                  {
                     continue;
                  }

                  if (part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value < viewMinTick)
                  {
                     prevController = ctrlParam;
                     continue;
                  }

                  if (/* view max > ctrl param's pos */viewMaxTick < part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value)
                  {
                     if (!ctrlParam.Selected)
                     {
                        break;
                     }

                     NomineeBreakPoint nomineeBreakPoint
                        = new NomineeBreakPoint
                        {
                           Controller = ctrlParam,
                           RelPosTick = (VSMRelTick)(part.AbsPosTick.Value + ctrlParam.RelPosTick.Value),
                           OriginalRelPosTick = (VSMRelTick)(part.AbsPosTick.Value + ctrlParam.RelPosTick.Value),
                           Value = ctrlParam.Value,
                           OriginalValue = ctrlParam.Value,
                           Minimum = minimum,
                           Maximum = maximum,
                           ViewHeight = viewHeight
                        };

                     // The trailing controller outside the range is kept as the group's last
                     // nominee, whether or not it was the grabbed one.
                     targetCtrl = nomineeBreakPoint;
                     setTargetCtrl = true;

                     // The trailing point becomes the dragged nominee only when it is the
                     // breakpoint that was grabbed.
                     if (!breakPoint.Controller.Equals(ctrlParam))
                     {
                        break;
                     }

                     draggingNominieeControlParameter = targetCtrl;
                     break;
                  }

                  if (ctrlParam.Selected)
                  {
                     if (isNominieeOriginal)
                     {
                        isNominieeOriginal = false;

                        int numSelectedCtrlParam = vm.GetNumSelectedControlParameter();
                        if (prevController != null && prevController.Selected && 1 < numSelectedCtrlParam)
                        {
                           NomineeBreakPoint prevNominee
                              = new NomineeBreakPoint
                              {
                                 Controller = prevController,
                                 RelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + prevController.RelPosTick.Value),
                                 OriginalRelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + prevController.RelPosTick.Value),
                                 Value = prevController.Value,
                                 OriginalValue = prevController.Value,
                                 Minimum = minimum,
                                 Maximum = maximum,
                                 ViewHeight = viewHeight
                              };

                           uiNomineeControlParameter.Ctrls.Add(prevNominee);
                        }
                     }

                     // Each selected controller in range becomes a nominee whose original position
                     // and value are stored for later offsets.
                     NomineeBreakPoint nomineeBreakPoint
                        = new NomineeBreakPoint
                        {
                           Controller = ctrlParam,
                           RelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value),
                           OriginalRelPosTick = (VSMRelTick)(part.AbsBeginTick.Value + ctrlParam.RelPosTick.Value),
                           Value = ctrlParam.Value,
                           OriginalValue = ctrlParam.Value,
                           Minimum = minimum,
                           Maximum = maximum,
                           ViewHeight = viewHeight
                        };

                     uiNomineeControlParameter.Ctrls.Add(nomineeBreakPoint);

                     // The grabbed breakpoint is found by comparing controllers, so the ref output
                     // points at the nominee made for the same model object.
                     if (breakPoint.Controller.Equals(ctrlParam))
                     {
                        draggingNominieeControlParameter = nomineeBreakPoint;
                     }

                     targetCtrl = nomineeBreakPoint;
                  }
               }

               if (setTargetCtrl && targetCtrl != null)
               {
                  uiNomineeControlParameter.Ctrls.Add(targetCtrl);
               }
               
               xUINomineeControlParameters.ControlParameters.Add(uiNomineeControlParameter);
            }
         }
         else
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Empties the nominee layer and redraws it.
      /// </summary>
      public void ClearNominees()
      {
         xUINomineeControlParameters.ControlParameters.Clear();
         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Starts a rubber-band selection at pt with zero size and makes the rectangle visible.
      /// DragRectangle resizes it and EndDragRectangle hides it.
      /// </summary>
      public void BeginDragRectangle(Point pt)
      {
         rangeSelectionRectangleMargin.Left = pt.X;
         rangeSelectionRectangleMargin.Top = pt.Y;
         rangeSelectionRectangleMargin.Right = 0.0;
         rangeSelectionRectangleMargin.Bottom = 0.0;
         xDragRectangle.Margin = rangeSelectionRectangleMargin;
         xDragRectangle.Width = 0.0;
         xDragRectangle.Height = 0.0;
         xDragRectangle.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Resizes the visible rectangle between ptStart and pt in any direction. Example: start
      /// (100, 100) and cursor (60, 140) give a corner at (60, 100) and a size of 40 × 40. Nothing
      /// happens while the rectangle is hidden.
      /// </summary>
      public void DragRectangle(Point pt, Point ptStart)
      {
         if (xDragRectangle.Visibility == Visibility.Visible)
         {
            // Each quadrant keeps the margin at the top-left corner and the width and height
            // positive.
            if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
            {
               rangeSelectionRectangleMargin.Left = ptStart.X;
               rangeSelectionRectangleMargin.Top = ptStart.Y;
               rangeSelectionRectangleMargin.Right = 0.0;
               rangeSelectionRectangleMargin.Bottom = 0.0;
               xDragRectangle.Margin = rangeSelectionRectangleMargin;
               xDragRectangle.Width = pt.X - ptStart.X;
               xDragRectangle.Height = pt.Y - ptStart.Y;
            }
            #region else
            else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
            {
               rangeSelectionRectangleMargin.Left = pt.X;
               rangeSelectionRectangleMargin.Top = ptStart.Y;
               rangeSelectionRectangleMargin.Right = 0.0;
               rangeSelectionRectangleMargin.Bottom = 0.0;
               xDragRectangle.Margin = rangeSelectionRectangleMargin;
               xDragRectangle.Width = ptStart.X - pt.X;
               xDragRectangle.Height = pt.Y - ptStart.Y;
            }
            else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
            {
               rangeSelectionRectangleMargin.Left = ptStart.X;
               rangeSelectionRectangleMargin.Top = pt.Y;
               rangeSelectionRectangleMargin.Right = 0.0;
               rangeSelectionRectangleMargin.Bottom = 0.0;
               xDragRectangle.Margin = rangeSelectionRectangleMargin;
               xDragRectangle.Width = pt.X - ptStart.X;
               xDragRectangle.Height = ptStart.Y - pt.Y;
            }
            else
            {
               rangeSelectionRectangleMargin.Left = pt.X;
               rangeSelectionRectangleMargin.Top = pt.Y;
               rangeSelectionRectangleMargin.Right = 0.0;
               rangeSelectionRectangleMargin.Bottom = 0.0;
               xDragRectangle.Margin = rangeSelectionRectangleMargin;
               xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
               xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
            }
            #endregion
         }
      }

      /// <summary>
      /// The size is reset and the rectangle hidden. The margin is left for the next
      /// BeginDragRectangle.
      /// </summary>
      public void EndDragRectangle()
      {
         xDragRectangle.Width = 0;
         xDragRectangle.Height = 0;
         xDragRectangle.Visibility = Visibility.Hidden;
      }

      /// <summary>
      /// Shows the value that the cursor's y stands for, next to the cursor and kept inside the
      /// parameter viewport. Unlike the drag overload and UpdateToolTip, the position it flips to
      /// near the right edge does not subtract the horizontal offset.
      /// </summary>
      public void UpdateMouseCursorGuide(Point pt)
      {
         if (!(DataContext is MusicalEditorViewModel vm
               && vm.ParameterViewer is ZoomScrollViewer parameterVSV))
         {
            return;
         }

         int value = ConvertViewPointToControlParameterValue(pt.Y);
         xMouseCursorGuide.Content = value.ToString(CultureInfo.InvariantCulture);

         Thickness margin = new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset, 0, 0);
         // Right and Bottom are filled with the label's far edges so the checks below can compare
         // them with the viewport.
         margin.Bottom = margin.Top + xMouseCursorGuide.ActualHeight;
         margin.Right = margin.Left + xMouseCursorGuide.ActualWidth;

         Rect screenRect = parameterVSV.ViewportRect();
         if (margin.Top < screenRect.Top)
         {
            margin.Top = screenRect.Top;
            margin.Bottom = margin.Top + xMouseCursorGuide.ActualHeight;
         }

         if (screenRect.Bottom < margin.Bottom)
         {
            margin.Bottom = screenRect.Bottom;
            margin.Top = margin.Bottom - xMouseCursorGuide.ActualHeight;
         }

         if (margin.Left < screenRect.Left)
         {
            margin.Left = screenRect.Left;
         }

         if (screenRect.Right < margin.Right)
         {
            margin.Left = pt.X - xMouseCursorGuide.ActualWidth;
         }

         xMouseCursorGuide.Margin = margin;
         xMouseCursorGuide.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Turns a view y into a control value for the current type. The result is always within the
      /// type's minimum and maximum, and it is 0 without a view model.
      /// </summary>
      public int ConvertViewPointToControlParameterValue(double y)
      {
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return 0;
         }

         int min = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
         int max = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);
         int defaultVal = MusicalEditorViewModel.GetDefaultControllerValue(ControlParameterType);
         double viewHeight = vm.DrawHeight;
         // Maps a view y to a value. A y of 0, after the top offset is removed, gives max, and a y
         // of DrawHeight gives min. Example: min 0, max 127 and DrawHeight 254 give a scale of
         // 0.5, so y = offset + 54 gives (254 - 54) * 0.5 = 100.
         double scale = (max - min) / viewHeight;
         y -= Design.UI.ControlParamter.maxLineTopOffset;

         // Rounding is away from zero at the midpoint. Example: 99.5 gives 100 and -0.5 gives -1.
         int value = (int)Math.Round(((double)viewHeight - y) * scale + min, MidpointRounding.AwayFromZero);
         value = Math.Max(min, Math.Min(max, value));

         if (ControlParameterType == ControlParameterTypeEnum.PitchBend)
         {
            // For pitch bend, any result within one scale step of zero snaps to the default value.
            // This makes the centre line easy to hit when the range is large compared with the
            // pixel height.
            if (-scale < value && value < scale)
            {
               value = defaultVal;
            }
         }

         return value;
      }

      /// <summary>
      /// Drag version of the value guide. For bars it shows the note's stored value plus the
      /// vertical change since ptStart, in model units and clamped. For breakpoints it shows the
      /// nominee's current value, which UpdateMoveNominee has already clamped. It does nothing
      /// without a nominee or viewport.
      /// </summary>
      public void UpdateMouseCursorGuide(Point pt, Point ptStart, ControlParameter nomineeControlParameter)
      {
         if (nomineeControlParameter == null)
         {
            return;
         }

         if (!(DataContext is MusicalEditorViewModel vm
               && vm.ParameterViewer is ZoomScrollViewer parameterVSV))
         {
            return;
         }

         if (ControlParameterType == ControlParameterTypeEnum.Velocity
             || ControlParameterType == ControlParameterTypeEnum.Mouth)
         {
            NomineeBar bar = nomineeControlParameter as NomineeBar;
            if (bar == null || bar.Note == null)
            {
               return;
            }

            int orgValue;
            if (ControlParameterType == ControlParameterTypeEnum.Velocity)
            {
               orgValue = bar.Note.NoteVelocity;
            }
            else
            {
               orgValue = bar.Note.GetNoteExpression().Opening;
            }

            // The clamping range for the result shown, so the guide never shows a value outside
            // the type's range.
            int minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
            int maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);

            // Both the click point and the current point are converted to values in 0..maximum.
            // Only their difference is added to the note's stored value, so the guide shows the
            // real result rather than a pixel value. Example: maximum 127, height 254, click y 127
            // and now y 100 give 64 - 77 = +13.
            int nomineeClickedValue = maximum - (int)((double)ptStart.Y / nomineeControlParameter.ViewHeight * maximum);
            int nomineeNowValue = maximum - (int)((double)pt.Y / nomineeControlParameter.ViewHeight * maximum);
            int val = orgValue + (nomineeNowValue - nomineeClickedValue);
            val = val > maximum ? maximum : val < minimum ? minimum : val;

            xMouseCursorGuide.Content = val.ToString(CultureInfo.InvariantCulture);
         }
         else
         {
            // Any nominee that is not a NomineeBreakPoint leaves the guide as it is.
            NomineeBreakPoint breakPoint = nomineeControlParameter as NomineeBreakPoint;
            if (breakPoint == null)
            {
               return;
            }

            xMouseCursorGuide.Content = breakPoint.Value.ToString(CultureInfo.InvariantCulture);
         }

         Thickness margin = new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset, 0, 0);
         margin.Bottom = margin.Top + xMouseCursorGuide.ActualHeight;
         margin.Right = margin.Left + xMouseCursorGuide.ActualWidth;

         Rect screenRect = parameterVSV.ViewportRect();
         if (margin.Top < screenRect.Top)
         {
            margin.Top = screenRect.Top;
            margin.Bottom = margin.Top + xMouseCursorGuide.ActualHeight;
         }

         if (screenRect.Bottom < margin.Bottom)
         {
            margin.Bottom = screenRect.Bottom;
            margin.Top = margin.Bottom - xMouseCursorGuide.ActualHeight;
         }

         if (margin.Left < screenRect.Left)
         {
            margin.Left = screenRect.Left;
         }

         if (screenRect.Right < margin.Right)
         {
            margin.Left = pt.X - ToolTipHorizontalOffset - xMouseCursorGuide.ActualWidth;
         }

         xMouseCursorGuide.Margin = margin;
         xMouseCursorGuide.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Shows the control's stored value next to the cursor, kept inside the parameter viewport.
      /// It flips to the left of the cursor when it would run past the right edge. A null control
      /// or missing viewport changes nothing.
      /// </summary>
      public void UpdateToolTip(ControlParameter controlParameter, Point ptCursor)
      {
         if (controlParameter == null)
         {
            return;
         }

         ZoomScrollViewer parameterVSV = (DataContext as MusicalEditorViewModel)?.ParameterViewer;
         if (parameterVSV == null)
         {
            return;
         }

         // Display control param value
         xToolTip.Content = controlParameter.Value.ToString(CultureInfo.InvariantCulture);

         // Calcurate margin
         Thickness margin = new Thickness(ptCursor.X + ToolTipHorizontalOffset, ptCursor.Y + ToolTipVerticalOffset, 0, 0);
         // Right and Bottom are the label's far edges, used only by the checks below.
         margin.Bottom = margin.Top + xToolTip.ActualHeight;
         margin.Right = margin.Left + xToolTip.ActualWidth;

         Rect screenRect = parameterVSV.ViewportRect();
         if (margin.Top < screenRect.Top)
         {
            margin.Top = screenRect.Top;
            margin.Bottom = margin.Top + xToolTip.ActualHeight;
         }

         if (screenRect.Bottom < margin.Bottom)
         {
            margin.Bottom = screenRect.Bottom;
            margin.Top = margin.Bottom - xToolTip.ActualHeight;
         }

         if (margin.Left < screenRect.Left)
         {
            margin.Left = screenRect.Left;
         }

         if (screenRect.Right < margin.Right)
         {
            margin.Left = ptCursor.X - ToolTipHorizontalOffset - xToolTip.ActualWidth;
         }

         xToolTip.Margin = margin;
         xToolTip.Visibility = Visibility.Visible;
      }
      
      /// <summary>
      /// Resets the velocity or mouth opening of every selected bar's note to the default, writing
      /// directly to the notes. It returns false when there are no parts or a mouth write fails.
      /// For any other type nothing is written and it returns true.
      /// </summary>
      public bool SetDefaultBarParameter()
      {
         if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
             || uiControlParameters.Count == 0)
         {
            return false;
         }

         for (int i = 0; i < uiControlParameters.Count; ++i)
         {
            List<ControlParameter> ctrls = uiControlParameters[i].Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
               continue;
            }

            for (int j = 0; j < ctrls.Count; ++j)
            {
               if (ctrls[j] is Bar bar && bar.IsSelected)
               {
                  WIVSMNote note = bar.Note;
                  if (note != null)
                  {
                     if (ControlParameterType == ControlParameterTypeEnum.Velocity)
                     {
                        // Velocity is written without a result check, unlike mouth below.
                        note.NoteVelocity = WIVSMNote.DefaultVelocity;
                     }
                     else if (ControlParameterType == ControlParameterTypeEnum.Mouth)
                     {
                        VSMNoteExpression expression = note.GetNoteExpression();
                        expression.Opening = WIVSMNote.DefaultMouth;
                        // Stops at the first mouth write that fails and returns false. Velocity
                        // writes are not checked.
                        if (!bar.Note.SetNoteExpression(expression))
                        {
                           return false;
                        }
                     }
                  }
               }
            }
         }

         return true;
      }

      /// <summary>
      /// The type is passed in instead of read from ControlParameterType. A null type is neither
      /// velocity nor mouth, so it also gives an empty list.
      /// </summary>
      public List<Bar> GetSelectedBars(ControlParameterTypeEnum? type)
      {
         // Types other than velocity and mouth have no bars, so the list is empty.
         if (type != ControlParameterTypeEnum.Velocity
             && type != ControlParameterTypeEnum.Mouth)
         {
            return new List<Bar>();
         }

         if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
             || uiControlParameters.Count == 0)
         {
            return new List<Bar>();
         }

         // Bars are collected in part order, then list order.
         List<Bar> selectedBars = new List<Bar>();
         for (int i = 0; i < uiControlParameters.Count; ++i)
         {
            List<ControlParameter> ctrls = uiControlParameters[i].Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
               continue;
            }

            for (int j = 0; j < ctrls.Count; ++j)
            {
               if (ctrls[j] is Bar bar && bar.IsSelected)
               {
                  selectedBars.Add(bar);
               }
            }
         }

         return selectedBars;
      }

      /// <summary>
      /// True as soon as one selected bar is found. Breakpoint types always give false.
      /// </summary>
      public bool HasSelectedBar()
      {
         switch (ControlParameterType)
         {
            case ControlParameterTypeEnum.Velocity:
            case ControlParameterTypeEnum.Mouth:
               if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
                   || uiControlParameters.Count == 0)
               {
                  return false;
               }

               for (int i = 0; i < uiControlParameters.Count; ++i)
               {
                  List<ControlParameter> ctrls = uiControlParameters[i].Ctrls;
                  if (ctrls == null || ctrls.Count == 0)
                  {
                     continue;
                  }

                  for (int j = 0; j < ctrls.Count; ++j)
                  {
                     if (ctrls[j] is Bar bar && bar.IsSelected)
                     {
                        return true;
                     }
                  }
               }

               return false;
         }

         return false;
      }

      /// <summary>
      /// Central handler for view-model update requests. Each call handles exactly one flag value,
      /// and a value matching no case does nothing. Most cases rebuild or redraw part of the lane
      /// and then call vm.UpdateViewport.
      /// </summary>
      private void UpdateView(
         object sender,
         UpdateViewTypeFlag typeFlags,
         UpdateObserverNotifyEventArgs observer = null,
         object addition = null)
      {
         if (typeFlags == UpdateViewTypeFlag.Null)
         {
            return;
         }

         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return;
         }

         switch (typeFlags)
         {
            // Track and part switches run the full rebuild-and-redraw sequence in their own
            // methods.
            case UpdateViewTypeFlag.ActiveTrackChanged:
               UpdateActiveTrack();
               break;

            case UpdateViewTypeFlag.ActivePartChanged:
               UpdateActivePart();
               break;

            #region case UpdateViewTypeFlag.ShowMusicalEditor:
            case UpdateViewTypeFlag.ShowMusicalEditor:
               DrawSongPosition();
               break;
            #endregion
            
            case UpdateViewTypeFlag.HorizontalZoomed:
            case UpdateViewTypeFlag.VerticalZoomed:
               UpdateZoomChanged();
               break;

            case UpdateViewTypeFlag.NoteVelocityChanged:
               // Only the bar values are refreshed from the notes, with no rebuild.
               UpdateVelocity(vm);
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.NoteExpressionChanged:
               UpdateMouth(vm);
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.ControlParameterChanged:
               // The lane is fully rebuilt for the current type, because controllers may have been
               // added, removed or moved.
               CreateControlParameter(vm, ControlParameterType);
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.ControlParameterSelectionChanged:
               // Both selection flags only copy model selection onto existing breakpoints. Bars
               // keep their own selection.
               RedrawSelectChangedControlParameters();
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.AllParameterSelectionChanged:
               RedrawSelectChangedControlParameters();
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.DisplayControlParameterChanged:
               // The new type comes in through addition. Any other object in addition is ignored.
               if (addition is ControlParameterTypeEnum type)
               {
                  UpdateDisplayControlParameter(type);
               }

               break;

            #region case UpdateViewTypeFlag.ControlParameterAreaSizeChanged:
            case UpdateViewTypeFlag.ControlParameterAreaSizeChanged:
               UpdateControlParameterAreaSizeChanged();
               break;
            #endregion
            
            case UpdateViewTypeFlag.QuantizeChanged:
               DrawBaseCanvas(vm);
               vm.UpdateViewport();
               break;

            // A tool change may switch the XSynth bank between picker and read-only text, so the
            // labels are updated with the redraw.
            case UpdateViewTypeFlag.EditModeChanged:
               RedrawControlParameterCanvas(vm);
               UpdateXSynthesizableVoiceBanks();
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.TrackColorChanged:
               UpdateTrackColor();
               break;

            case UpdateViewTypeFlag.OpenParameterView:
               // Restores the last used parameter type and marks the area as unfolded.
               vm.ControlParameterType = (ControlParameterTypeEnum)UserSettings.Instance.ControlParameterType;
               UserSettings.Instance.RegisterControlParameterAreaFolded(false);

               // The nominee layer gets the restored type and range before the lane is built, so
               // previews use the same range as the controls.
               xUINomineeControlParameters.ControlParameterType = ControlParameterType;
               xUINomineeControlParameters.Minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType);
               xUINomineeControlParameters.Maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType);

               CreateControlParameter(vm, ControlParameterType);
               DrawBaseCanvas(vm);
               DrawControlParameterCanvas(vm);
               UpdateOutsideActivePartLayer(vm);
               UpdateXSynthPrimaryVoiceName();
               UpdateXSynthesizableVoiceBanks();
               vm.UpdateViewport();
               break;

            // Grid lines move with time-signature changes, so the grid and control positions are
            // both redrawn.
            case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
               DrawBaseCanvas(vm);
               RedrawControlParameterCanvas(vm);
               vm.UpdateViewport();
               break;

            case UpdateViewTypeFlag.NoteChanged:
               // Only bar types depend on notes, so breakpoint lanes ignore note changes.
               if (ControlParameterType == ControlParameterTypeEnum.Velocity
                   || ControlParameterType == ControlParameterTypeEnum.Mouth)
               {
                  CreateControlParameter(vm, ControlParameterType);
                  vm.UpdateViewport();
               }

               break;

            case UpdateViewTypeFlag.Scrolled:
               // The XSynth labels stick to the viewport's left edge, so scrolling only moves
               // them.
               RedrawXSynthPrimaryVoiceName();
               RedrawXSynthesizableVoiceBanks();
               break;

            #region case UpdateViewTypeFlag.ModelChanged:
            case UpdateViewTypeFlag.ModelChanged:
            {
               // Model changes are split three ways: an active part in the active track, an active
               // track without a part, and no active track.
               WIVSMMidiTrack activeTrack = vm.ActiveTrack;
               // The active part is ignored while there is no active track.
               WIVSMMidiPart activePart = activeTrack != null ? vm.ActivePart : null;
               if (activePart != null)
               {
                  // Track-level notifications are handled per object in the notification.
                  if (observer?.ObjectsType == typeof(WIVSMMidiTrack))
                  {
                     foreach (object obj in observer.Objects)
                     {
                        if (observer.NotifyType == VSMNotifyType.DidRemove)
                        {
                           // A removed track matters only if it held the active part. In that case
                           // everything is cleared and handling stops.
                           if (activePart.Parent?.Equals(vm.ActiveTrack) != false)
                           {
                              continue;
                           }

                           ClearControlParameter();
                           return;
                        }
                        else
                        {
                           UpdateControlParameter(vm, observer.NotifyType, obj, observer.ObjectsType);
                        }
                     }
                  }
                  else if (activePart.Parent?.Equals(activeTrack) == true)
                  {
                     switch (observer?.NotifyType)
                     {
                        case VSMNotifyType.DidRemove:
                           // A removal or a part move or resize rebuilds the whole lane instead of
                           // patching it.
                           ClearControlParameter();
                           CreateControlParameter(vm, ControlParameterType);
                           break;

                        case VSMNotifyType.DidUpdatePos:
                        case VSMNotifyType.DidUpdateDuration:
                           ClearControlParameter();
                           CreateControlParameter(vm, ControlParameterType);
                           UpdateOutsideActivePartLayer(vm);
                           RedrawXSynthPrimaryVoiceName();
                           RedrawXSynthesizableVoiceBanks();
                           break;

                        // A singer change needs both XSynth labels. A secondary-singer change
                        // needs only the bank picker.
                        case VSMNotifyType.DidUpdateSinger:
                           UpdateXSynthPrimaryVoiceName();
                           UpdateXSynthesizableVoiceBanks();
                           break;

                        case VSMNotifyType.DidUpdateSecondarySinger:
                           UpdateXSynthesizableVoiceBanks();
                           break;
                     }
                  }
               }
               else if (vm.ActiveTrack != null && vm.ActivePart == null)
               {
                  // With an active track but no active part, the lane is rebuilt for all of the
                  // track's parts.
                  ClearControlParameter();
                  CreateControlParameter(vm, ControlParameterType);
               }
               else
               {
                  // Without an active track, the lane is emptied.
                  ClearControlParameter();
               }

               break;
            }
            #endregion
         }
      }

      private void SongPositionPropertyChanged()
      {
         MoveSongPosition();
      }

      /// <summary>
      /// Sets the playhead line to run from the top to the guide canvas's current height. It is
      /// called again when the area is resized or shown, so the line keeps the full height.
      /// </summary>
      private void DrawSongPosition()
      {
         var geometry = new LineGeometry
         {
            StartPoint = new Point(0.0, 0.0),
            EndPoint = new Point(0.0, xGuideCanvas.ActualHeight)
         };
         pathSongPos.Data = geometry;
      }

      /// <summary>
      /// Moves the playhead line horizontally. Example: tick 960 at 0.1 pixels per tick gives x 96.
      /// Nothing happens without a view model.
      /// </summary>
      private void MoveSongPosition()
      {
         if (DataContext is MusicalEditorViewModel vm)
         {
            // The playhead x is the tick multiplied by the width per tick. It is truncated to an
            // int tick first.
            songPosTranslate.X = (int)(long)SongPosition * vm.WidthPerTick;
         }
      }

      /// <summary>
      /// Replaces the attached behaviour set to match the current edit mode and sets the nominee
      /// layer's tool type. The value guide and tooltip are hidden first. A mode not in any case
      /// leaves the behaviours and cursor as they were.
      /// </summary>
      private void EditModePropertyChanged()
      {
         xMouseCursorGuide.Visibility = Visibility.Hidden;
         xToolTip.Visibility = Visibility.Hidden;

         BehaviorCollection behaviors = Interaction.GetBehaviors(this);

         switch (EditMode)
         {
            case EditModeME.Arrow:
            case EditModeME.Scissors:
            case EditModeME.Emotion:
            case EditModeME.Pitch:
            case EditModeME.PitchPencil:
            case EditModeME.PitchEraser:
            case EditModeME.Vibrato:
            case EditModeME.Amplitude:
            case EditModeME.PhonemeTiming:
               // All these modes share the arrow behaviours. Only selecting, moving, rectangle
               // selection, double clicks and playhead jumps act in the lane.
               Cursor = null;

               // Behaviors are replaced as a whole set per tool, so handlers from the previous
               // tool never stay attached.
               behaviors.Clear();
               behaviors.Add(new ParameterViewArrowIdleBehavior());
               behaviors.Add(new TrackEditor.ParameterViewIsDoubleClickBehavior());
               behaviors.Add(new ParameterViewParameterRectangleSelectBehavior());
               behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
               behaviors.Add(new ParameterViewParameterMoveBehavior());
               behaviors.Add(new ParameterViewParameterCtrlSelectBehavior());
               behaviors.Add(new ParameterViewParameterShiftSelectBehavior());
               behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
               behaviors.Add(new ParameterViewSongPositionJumpBehavior());

               // The nominee tool type tells the nominee layer which tool made the preview.
               xUINomineeControlParameters.NomineeType = NomineeEditToolType.Other;

               break;

            case EditModeME.Pencil:
               // Pencil gets its own cursor and insert behaviours. It keeps move and single-select
               // behaviours, but not rectangle selection.
               Cursor = VocCursors.Pencil;

               behaviors.Clear();
               behaviors.Add(new ParameterViewPencilIdleBehavior());
               behaviors.Add(new ParameterViewParameterInsertWaitBehavior());
               behaviors.Add(new ParameterViewParameterInsertBehavior());
               behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
               behaviors.Add(new ParameterViewParameterMoveBehavior());
               behaviors.Add(new ParameterViewParameterSingleSelectBehavior());

               xUINomineeControlParameters.NomineeType = NomineeEditToolType.Pencil;
               break;

            case EditModeME.Line:
               // The line tool works like the pencil, but with line-insert behaviours.
               Cursor = VocCursors.LinePencil;

               behaviors.Clear();
               behaviors.Add(new ParameterViewLineIdleBehavior());
               behaviors.Add(new ParameterViewParameterLineInsertWaitBehavior());
               behaviors.Add(new ParameterViewParameterLineInsertBehavior());
               behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
               behaviors.Add(new ParameterViewParameterMoveBehavior());
               behaviors.Add(new ParameterViewParameterSingleSelectBehavior());

               xUINomineeControlParameters.NomineeType = NomineeEditToolType.Line;
               break;
         }
      }

      /// <summary>
      /// Finds a part's lane entry by a linear search with Equals. The result is null for a null
      /// part, an empty list or no match.
      /// </summary>
      public UIControlParameter FindUIControlParameter(WIVSMMidiPart part)
      {
         if (part == null)
         {
            return null;
         }

         if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
             || uiControlParameters.Count == 0)
         {
            return null;
         }

         for (int i = 0; i < uiControlParameters.Count; ++i)
         {
            UIControlParameter uiControlParameter = uiControlParameters[i];
            if (uiControlParameter == null)
            {
               continue;
            }

            WIVSMMidiPart uiPart = uiControlParameter.Part;
            if (uiPart != null)
            {
               if (uiPart.Equals(part))
               {
                  return uiControlParameter;
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Empties the lane and redraws it. Nothing in the model changes.
      /// </summary>
      private void ClearControlParameter()
      {
         xUIControlParameters.ControlParameters.Clear();
         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Hands every setting the grid needs to xGridLine and asks it to redraw: sequence, time
      /// signature, song end, scale, brushes and quantize grid. It stops without the main view
      /// model, track editor, active track or sequence, and the grid then keeps its old settings.
      /// </summary>
      private void DrawBaseCanvas(MusicalEditorViewModel vm)
      {
         MainViewModel mainVM = MainVM;
         if (mainVM == null)
         {
            return;
         }

         TrackEditorViewModel trackEditorVM = mainVM.TrackEditorVM;
         if (trackEditorVM == null)
         {
            return;
         }

         if (vm == null)
         {
            return;
         }

         MusicalEditorViewModel meVM = vm;
         if (meVM.ActiveTrack == null)
         {
            return;
         }

         WIVSMSequence seq = meVM.VSMSequence;
         if (seq == null)
         {
            return;
         }

         // The panel background is set here, so it appears with the first grid draw.
         xPanel.Background = brushBackground;

         xGridLine.ViewHeight = meVM.ViewHeight;
         xGridLine.DefaultTimeSig = seq.DefaultTimeSigValue;
         xGridLine.VSMSequence = seq;
         xGridLine.MainVM = mainVM;
         xGridLine.MEVM = meVM;
         xGridLine.SongEndTick = trackEditorVM.SongEndTick;
         xGridLine.WidthPerTick = meVM.WidthPerTick;
         xGridLine.BrushMeasure = brushMeasure;
         xGridLine.BrushBeat = brushBeat;
         xGridLine.BrushBase = brushBase;
         xGridLine.ControlParameterType = meVM.ControlParameterType;
         xGridLine.QuantizeType = meVM.Quantize;
         xGridLine.WidthPerQuantize = meVM.WidthPerQuantize;
         xGridLine.BrushQuantize = brushQuantize;
         xGridLine.InvalidateVisual();
      }

      /// <summary>
      /// Sizes the two dark layers that cover the lane outside the active part, in pixels. Example:
      /// a part from tick 960 to 1920 at 0.1 pixels per tick gives a left layer 96 wide and a right
      /// layer starting at 192 and running to SongWidth.
      /// </summary>
      private void UpdateOutsideActivePartLayer(MusicalEditorViewModel vm)
      {
         WIVSMMidiPart activePart = vm.ActivePart;
         if (activePart == null)
         {
            // With no active part, one layer darkens the whole width and the right one is hidden.
            if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
            {
               xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
            }

            tmpThickness.Left = 0;
            tmpThickness.Top = 0;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xOutsideActivePartLeftDarkLayer.Margin = tmpThickness;
            // Uses the canvas's current width. Before the first layout pass this width is 0.
            xOutsideActivePartLeftDarkLayer.Width = xOutsideActivePartCanvas.ActualWidth;
            xOutsideActivePartLeftDarkLayer.Height = vm.ViewHeight;

            if (xOutsideActivePartRightDarkLayer.Visibility == Visibility.Visible)
            {
               xOutsideActivePartRightDarkLayer.Visibility = Visibility.Collapsed;
            }
         }
         else
         {
            // Covers the area left of the active part. A negative position gives width 0.
            double left = (activePart.AbsPosTick.Value) * vm.WidthPerTick;
            if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
            {
               xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
            }

            tmpThickness.Left = 0;
            tmpThickness.Top = 0;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xOutsideActivePartLeftDarkLayer.Margin = tmpThickness;
            xOutsideActivePartLeftDarkLayer.Width = left < 0 ? 0 : left;
            xOutsideActivePartLeftDarkLayer.Height = vm.ViewHeight;

            double right = (activePart.AbsEndTick.Value) * vm.WidthPerTick;
            if (xOutsideActivePartRightDarkLayer.Visibility != Visibility.Visible)
            {
               xOutsideActivePartRightDarkLayer.Visibility = Visibility.Visible;
            }
                   
            tmpThickness.Left = (activePart.AbsEndTick.Value) * vm.WidthPerTick;
            tmpThickness.Top = 0;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xOutsideActivePartRightDarkLayer.Margin = tmpThickness;
            // Covers the area from the part's end to the song end. Width is 0 when the part
            // reaches past the song.
            xOutsideActivePartRightDarkLayer.Width = vm.SongWidth < right ? 0 : vm.SongWidth - right;
            xOutsideActivePartRightDarkLayer.Height = vm.ViewHeight;
         }
      }

      /// <summary>
      /// Removes any vertical stretch, then passes the current scale and height to both control
      /// layers and redraws the control layer. Without an active track only the stretch is removed.
      /// </summary>
      private void DrawControlParameterCanvas(MusicalEditorViewModel vm)
      {
         // Resets the vertical stretch, because the canvases are drawn afresh at the current
         // height.
         scaleTransform.ScaleY = 1.0;

         if (vm?.ActiveTrack == null)
         {
            return;
         }

         // Stores the height this draw used, which later resize stretches divide by.
         drawnCanvasHeight = vm.ViewHeight;

         xUIControlParameters.WidthPerTick = vm.WidthPerTick;
         xUIControlParameters.ViewHeight = drawnCanvasHeight;
         xUINomineeControlParameters.WidthPerTick = vm.WidthPerTick;
         xUINomineeControlParameters.ViewHeight = drawnCanvasHeight;
         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Moves every existing control to its tick at the current scale and redraws both layers with
      /// the current height. No controls are created or removed. With no lane entries it returns
      /// after removing the vertical stretch, before storing the height.
      /// </summary>
      private void RedrawControlParameterCanvas(MusicalEditorViewModel vm)
      {
         scaleTransform.ScaleY = 1.0;

         if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
             || uiControlParameters.Count == 0)
         {
            return;
         }

         for (int i = 0; i < uiControlParameters.Count; ++i)
         {
            List<ControlParameter> ctrls = uiControlParameters[i]?.Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
               continue;
            }

            for (int j = 0; j < ctrls.Count; ++j)
            {
               ControlParameter ctrl = ctrls[j];
               if (ctrl != null)
               {
                  // Each control's x is its tick times the pixels per tick. Example: tick 480 at
                  // 0.2 gives x 96.
                  Canvas.SetLeft(ctrl, ctrl.RelPosTick.Value * vm.WidthPerTick);
                  Canvas.SetTop(ctrl, 0);
               }
            }
         }

         drawnCanvasHeight = vm.ViewHeight;

         xUIControlParameters.WidthPerTick = vm.WidthPerTick;
         xUIControlParameters.ViewHeight = drawnCanvasHeight;
         xUINomineeControlParameters.WidthPerTick = vm.WidthPerTick;
         xUINomineeControlParameters.ViewHeight = drawnCanvasHeight;
         xUIControlParameters.InvalidateVisual();
         xUINomineeControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Copies model selection onto breakpoints before redrawing the lane. For velocity and mouth
      /// only the redraw happens, because bars keep their own selection.
      /// </summary>
      private void RedrawSelectChangedControlParameters()
      {
         switch (ControlParameterType)
         {
            case ControlParameterTypeEnum.Velocity:
            case ControlParameterTypeEnum.Mouth:
               break;

            default:
               if (!(xUIControlParameters.ControlParameters is List<UIControlParameter> uiControlParameters)
                   || uiControlParameters.Count == 0)
               {
                  return;
               }

               for (int i = 0; i < uiControlParameters.Count; ++i)
               {
                  List<ControlParameter> ctrls = uiControlParameters[i]?.Ctrls;
                  if (ctrls == null || ctrls.Count == 0)
                  {
                     continue;
                  }

                  for (int j = 0; j < ctrls.Count; ++j)
                  {
                     if (ctrls[j] is BreakPoint breakPoint && breakPoint.Controller != null)
                     {
                        // Only changed flags are written, to keep the breakpoints in step with
                        // model selection.
                        if (breakPoint.IsSelected != breakPoint.Controller.Selected)
                        {
                           breakPoint.IsSelected = breakPoint.Controller.Selected;
                        }
                     }
                  }
               }

               break;
         }

         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Rebuilds the whole lane for the given type from the parts of midiTrack, or of the active
      /// track when midiTrack is null. With no parts or no parameter viewer it returns early and
      /// the previous lane stays. Otherwise the lane is rebuilt as bars or breakpoints and redrawn.
      /// </summary>
      private void CreateControlParameter(
         MusicalEditorViewModel vm, ControlParameterTypeEnum type, WIVSMMidiTrack midiTrack = null)
      {
         List<WIVSMMidiPart> midiParts;
         if (midiTrack != null)
         {
            midiParts = midiTrack.MidiParts;
         }
         else
         {
            midiParts = vm?.ActiveTrack?.MidiParts;
         }

         if (midiParts == null || midiParts.Count == 0)
         {
            return;
         }

         ZoomScrollViewer parameterVSV = vm?.ParameterViewer;
         if (parameterVSV == null)
         {
            return;
         }

         int minimum = MusicalEditorViewModel.GetMinControllerValue(type);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(type);

         // The lane layer is given its type, viewer, range and scale before any control is added.
         xUIControlParameters.ControlParameterType = type;
         xUIControlParameters.ZSV = parameterVSV;
         xUIControlParameters.Minimum = minimum;
         xUIControlParameters.Maximum = maximum;
         xUIControlParameters.WidthPerTick = vm.WidthPerTick;
         xUIControlParameters.ViewHeight = vm.ViewHeight;

         if (type == ControlParameterTypeEnum.Velocity
            || type == ControlParameterTypeEnum.Mouth)
         {
            // Selected notes are collected before the bars are cleared, so bar selection survives
            // a rebuild.
            List<WIVSMNote> selectedNotes = new List<WIVSMNote>();
            foreach (UIControlParameter uiCtrl in xUIControlParameters.ControlParameters)
            {
               foreach (ControlParameter ctrl in uiCtrl.Ctrls)
               {
                  if (ctrl is Bar bar)
                  {
                     if (bar.IsSelected)
                     {
                        WIVSMNote note = bar.Note;
                        if (note != null)
                        {
                           selectedNotes.Add(note);
                        }
                     }
                  }
               }
            }

            // The lane is emptied only after the selected notes have been collected from it.
            ClearControlParameter();

            for (int i = 0; i < midiParts.Count; ++i)
            {
               WIVSMMidiPart midiPart = midiParts[i];
               // Parts without a Parent are skipped in the bar branch only.
               if (midiPart == null || midiPart.Parent == null)
               {
                  continue;
               }

               long minTick = midiPart.AbsBeginTick.Value;
               long maxTick = midiPart.AbsEndTick.Value;
               UIControlParameter uiControlParameter
                  = new UIControlParameter { Part = midiPart, BrushControl = brushControl, BrushControlSelected = brushControlSelected };

               for (ulong j = 0; j < midiPart.NumNotes; ++j)
               {
                  WIVSMNote note = midiPart.GetNote(j);
                  if (note == null)
                  {
                     continue;
                  }
                  // Only notes starting inside the part's tick range get a bar. A note exactly at
                  // the end tick is excluded.
                  if (minTick <= /* parent pos tick <= */note.AbsPosTick && /* parent end tick > */note.AbsPosTick < maxTick)
                  {
                     // Velocity reads the note directly. Every other type here means mouth, read
                     // from the expression's Opening.
                     int value = (type == ControlParameterTypeEnum.Velocity) ? note.NoteVelocity : note.GetNoteExpression().Opening;
                     Bar bar = new Bar
                     {
                        Note = note,
                        RelPosTick = (VSMRelTick)(midiPart.AbsPosTick.Value + note.RelPosTick.Value),
                        Value = value,
                        Minimum = minimum,
                        Maximum = maximum,
                        ViewHeight = vm.ViewHeight
                     };

                     // Selection is matched with List.Contains, which compares notes by Equals, so
                     // a rebuilt bar gets the selection of its note.
                     if (selectedNotes.Contains(note))
                     {
                        bar.IsSelected = true;
                     }

                     Canvas.SetLeft(bar, bar.RelPosTick.Value * vm.WidthPerTick);
                     Canvas.SetTop(bar, 0);
                     uiControlParameter.Ctrls.Add(bar);
                  }
               }

               xUIControlParameters.ControlParameters.Add(uiControlParameter);

               // Raises a selection change for each part rebuilt, so selection views stay in step.
               vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
            }
         }
         else
         {
            ClearControlParameter();

            VSMControllerType vsmControlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(type);
            // A result of -1 means the type has no VSM controller type. No breakpoints are built
            // then, and the lane stays empty.
            if (vsmControlType != (VSMControllerType)(-1))
            {
               for (int i = 0; i < midiParts.Count; ++i)
               {
                  WIVSMMidiPart midiPart = midiParts[i];
                  if (midiPart == null)
                  {
                     continue;
                  }

                  ulong numCtrlParam = midiPart.GetNumController(vsmControlType);
                  long minTick = midiPart.AbsBeginTick.Value;
                  long maxTick = midiPart.AbsEndTick.Value;
                  UIControlParameter uiControlParameter = new UIControlParameter
                  {
                     Part = midiPart,
                     BrushControl = brushControl,
                     BrushControlSelected = brushControlSelected,
                     StartValue = GetPartStartBreakPointValue(midiPart, type)
                  };

                  for (ulong j = 0; j < numCtrlParam; ++j)
                  {
                     WIVSMMidiController ctrlParam = midiPart.GetController(vsmControlType, j);
                     if (ctrlParam == null)
                     {
                        continue;
                     }

                     // Breakpoints at or after the part's end tick are not shown.
                     if (minTick <= /* beginTick <= */ctrlParam.AbsPosTick && /* endTick > */ctrlParam.AbsPosTick < maxTick)
                     {
                        BreakPoint breakPoint = new BreakPoint
                        {
                           Controller = ctrlParam,
                           RelPosTick = (VSMRelTick)(midiPart.AbsPosTick.Value + ctrlParam.RelPosTick.Value),
                           Value = ctrlParam.Value, Minimum = minimum,
                           Maximum = maximum,
                           IsSelected = ctrlParam.Selected,
                           ViewHeight = vm.ViewHeight
                        };

                        Canvas.SetLeft(breakPoint, breakPoint.RelPosTick.Value * vm.WidthPerTick);
                        Canvas.SetTop(breakPoint, 0);
                        uiControlParameter.Ctrls.Add(breakPoint);
                     }
                  }

                  xUIControlParameters.ControlParameters.Add(uiControlParameter);
               }
            }
         }

         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Sends a model notification to UpdateBar for notes or UpdateBreakPoint for controllers,
      /// then redraws the lane. Other object types only cause the redraw.
      /// </summary>
      private void UpdateControlParameter(MusicalEditorViewModel vm, VSMNotifyType notifyType, object obj, Type objType)
      {
         if (vm?.ActiveTrack == null
             || obj == null)
         {
            return;
         }

         if (objType == typeof(WIVSMNote))
         {
            WIVSMNote note = obj as WIVSMNote;
            if (note != null)
            {
               UpdateBar(vm, note, notifyType);
            }
         }
         else if (objType == typeof(WIVSMMidiController))
         {
            WIVSMMidiController controller = obj as WIVSMMidiController;
            if (controller != null)
            {
               UpdateBreakPoint(vm, controller, notifyType);
            }
         }
         
         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Patches one part's bars after a note notification, without a full rebuild. Inserted notes
      /// inside the part get a bar. Moved notes update their bar's tick and drop the bar if it
      /// leaves the part. Value updates refresh the value. Every case re-sorts the list by tick.
      /// Types other than velocity and mouth are ignored.
      /// </summary>
      private void UpdateBar(MusicalEditorViewModel vm, WIVSMNote note, VSMNotifyType notifyType)
      {
         if (vm?.ActiveTrack == null
             || note?.Parent == null)
         {
            return;
         }

         // The lane entry is found from the note's parent part. A note whose part has no entry, or
         // an entry with no controls, is ignored.
         UIControlParameter uiControlParameter = FindUIControlParameter(note.Parent);
         if (uiControlParameter == null)
         {
            return;
         }

         List<ControlParameter> ctrls = uiControlParameter.Ctrls;
         if (ctrls == null || ctrls.Count == 0)
         {
            return;
         }

         switch (ControlParameterType)
         {
            case ControlParameterTypeEnum.Velocity:
               switch (notifyType)
               {
                  case VSMNotifyType.DidInsert:
                     // Only a note starting inside the part gets a bar. The end tick is excluded,
                     // as in CreateControlParameter.
                     if (note.Parent.AbsBeginTick.Value <= note.AbsPosTick.Value
                         && note.AbsPosTick.Value < note.Parent.AbsEndTick.Value)
                     {
                        Bar hitControlParameter = new Bar
                        {
                           Note = note,
                           RelPosTick = (VSMRelTick)(note.Parent.AbsBeginTick.Value + note.RelPosTick.Value),
                           Value = note.NoteVelocity,
                           Minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType),
                           Maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType),
                           ViewHeight = vm.ViewHeight
                        };

                        Canvas.SetLeft(hitControlParameter, hitControlParameter.RelPosTick.Value * vm.WidthPerTick);
                        Canvas.SetTop(hitControlParameter, 0);
                        uiControlParameter.Ctrls.Add(hitControlParameter);
                     }

                     break;

                  case VSMNotifyType.DidUpdatePos:
                     for (int i = 0; i < uiControlParameter.Ctrls.Count; ++i)
                     {
                        if (uiControlParameter.Ctrls[i] is Bar bar
                            && bar.Note != null
                            && note.Equals(bar.Note))
                        {
                           // After a move, a bar outside its part is removed. The list is
                           // re-sorted by tick below.
                           bar.RelPosTick = (VSMRelTick)note.AbsPosTick.Value;

                           WIVSMMidiPart part = uiControlParameter.Part;
                           if (part != null)
                           {
                              if (part.AbsPosTick.Value <= bar.RelPosTick.Value && bar.RelPosTick.Value < part.AbsEndTick.Value)
                              {
                                 continue;
                              }

                              uiControlParameter.Ctrls.Remove(bar);
                           }
                        }
                     }

                     break;

                  case VSMNotifyType.DidUpdateNoteVelocity:
                     for (int i = 0; i < uiControlParameter.Ctrls.Count; ++i)
                     {
                        if (uiControlParameter.Ctrls[i] is Bar bar && bar.Note != null && note.Equals(bar.Note))
                        {
                           // The bar takes the note's new velocity.
                           bar.Value = note.NoteVelocity;
                        }
                     }

                     break;
               }

               // Bars are kept in tick order. The comparison casts the tick difference to int.
               uiControlParameter.Ctrls.Sort((a, b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
               break;

            // The mouth branch does the same steps as velocity, but reads the expression's
            // Opening.
            case ControlParameterTypeEnum.Mouth:
               switch (notifyType)
               {
                  case VSMNotifyType.DidInsert:
                     if (note.Parent.AbsBeginTick.Value <= note.AbsPosTick.Value
                         && note.AbsPosTick.Value < note.Parent.AbsEndTick.Value)
                     {
                        Bar hitControlParameter = new Bar
                        {
                           Note = note,
                           RelPosTick = (VSMRelTick)(note.Parent.AbsBeginTick.Value + note.RelPosTick.Value),
                           Value = note.GetNoteExpression().Opening,
                           Minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType),
                           Maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType),
                           ViewHeight = vm.ViewHeight
                        };

                        Canvas.SetLeft(hitControlParameter, hitControlParameter.RelPosTick.Value * vm.WidthPerTick);
                        Canvas.SetTop(hitControlParameter, 0);
                        uiControlParameter.Ctrls.Add(hitControlParameter);
                     }

                     break;

                  case VSMNotifyType.DidUpdatePos:
                     for (int i = 0; i < uiControlParameter.Ctrls.Count; ++i)
                     {
                        if (uiControlParameter.Ctrls[i] is Bar bar && bar.Note != null && note.Equals(bar.Note))
                        {
                           bar.RelPosTick = (VSMRelTick)note.AbsPosTick.Value;

                           WIVSMMidiPart part = uiControlParameter.Part;
                           if (part != null)
                           {
                              if (part.AbsPosTick.Value <= bar.RelPosTick.Value && bar.RelPosTick.Value < part.AbsEndTick.Value)
                              {
                                 continue;
                              }

                              uiControlParameter.Ctrls.Remove(bar);
                           }
                        }
                     }

                     break;

                  case VSMNotifyType.DidUpdateNoteExpression:
                     for (int i = 0; i < uiControlParameter.Ctrls.Count; ++i)
                     {
                        if (uiControlParameter.Ctrls[i] is Bar bar && bar.Note != null && note.Equals(bar.Note))
                        {
                           bar.Value = note.GetNoteExpression().Opening;
                        }
                     }

                     break;
               }

               uiControlParameter.Ctrls.Sort((a, b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
               break;
         }
      }

      /// <summary>
      /// Copies each note's velocity onto its bar when they differ, then redraws. Nothing happens
      /// unless the type is velocity and the active track has parts.
      /// </summary>
      private void UpdateVelocity(MusicalEditorViewModel vm)
      {
         if (ControlParameterType != ControlParameterTypeEnum.Velocity)
         {
            return;
         }

         List<WIVSMMidiPart> parts = vm?.ActiveTrack?.MidiParts;
         if (parts == null || parts.Count == 0)
         {
            return;
         }

         for (int i = 0; i < parts.Count; ++i)
         {
            UIControlParameter uiCtrl = FindUIControlParameter(parts[i]);

            if (uiCtrl != null)
            {
               List<ControlParameter> ctrls = uiCtrl.Ctrls;
               if (ctrls == null || ctrls.Count == 0)
               {
                  continue;
               }

               for (int j = 0; j < ctrls.Count; ++j)
               {
                  if (ctrls[j] is Bar bar)
                  {
                     if (bar.Note != null)
                     {
                        if (bar.Value != bar.Note.NoteVelocity)
                        {
                           bar.Value = bar.Note.NoteVelocity;
                        }
                     }
                  }
               }
            }
         }

         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// The mouth version of UpdateVelocity, comparing and copying the expression's Opening.
      /// </summary>
      private void UpdateMouth(MusicalEditorViewModel vm)
      {
         if (ControlParameterType != ControlParameterTypeEnum.Mouth)
         {
            return;
         }

         List<WIVSMMidiPart> parts = vm?.ActiveTrack?.MidiParts;
         if (parts == null || parts.Count == 0)
         {
            return;
         }

         for (int i = 0; i < parts.Count; ++i)
         {
            UIControlParameter uiCtrl = FindUIControlParameter(parts[i]);

            if (uiCtrl != null)
            {
               List<ControlParameter> ctrls = uiCtrl.Ctrls;
               if (ctrls == null || ctrls.Count == 0)
               {
                  continue;
               }

               for (int j = 0; j < ctrls.Count; ++j)
               {
                  if (ctrls[j] is Bar bar)
                  {
                     if (bar.Note != null)
                     {
                        if (bar.Value != bar.Note.GetNoteExpression().Opening)
                        {
                           bar.Value = bar.Note.GetNoteExpression().Opening;
                        }
                     }
                  }
               }
            }
         }

         xUIControlParameters.InvalidateVisual();
      }

      /// <summary>
      /// Patches one part's breakpoints after a controller notification. Value updates copy the
      /// value. Moves update the tick, drop breakpoints outside the part and re-sort. Inserts
      /// inside the part add a breakpoint and re-sort. Only that part's entry is redrawn.
      /// </summary>
      private void UpdateBreakPoint(
         MusicalEditorViewModel vm, WIVSMMidiController controller, VSMNotifyType notifyType)
      {
         if (vm == null
             || vm.ActiveTrack == null
             || controller == null
             || controller.Parent == null)
         {
            return;
         }

         // Notifications for other controller types do not concern the lane being shown.
         if (MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(ControlParameterType)
             != controller.Type)
         {
            return;
         }

         UIControlParameter uiCtrl = FindUIControlParameter(controller.Parent);
         List<ControlParameter> ctrls = uiCtrl?.Ctrls;
         if (ctrls == null || ctrls.Count == 0)
         {
            return;
         }

         switch (notifyType)
         {
            case VSMNotifyType.DidUpdateValue:
               for (int i = 0; i < ctrls.Count; ++i)
               {
                  if (ctrls[i] is BreakPoint breakPoint && controller.Equals(breakPoint.Controller))
                  {
                     // Several breakpoints matching the same controller would all get the value,
                     // because the loop does not stop at the first match.
                     breakPoint.Value = controller.Value;
                  }
               }

               break;

            case VSMNotifyType.DidUpdatePos:
               for (int i = 0; i < ctrls.Count; ++i)
               {
                  if (ctrls[i] is BreakPoint breakPoint && uiCtrl.Part != null)
                  {
                     if (controller.Equals(breakPoint.Controller))
                     {
                        breakPoint.RelPosTick = (VSMRelTick)controller.AbsPosTick.Value;
                        // Here both ends are inclusive, unlike the rebuild in
                        // CreateControlParameter, which excludes the end tick.
                        if (uiCtrl.Part.AbsBeginTick.Value <= breakPoint.RelPosTick.Value
                            && breakPoint.RelPosTick.Value <= uiCtrl.Part.AbsEndTick.Value)
                        {
                           // nop
                        }
                        else
                        {
                           ctrls.Remove(breakPoint);
                        }
                     }
                  }
               }

               uiCtrl.Ctrls.Sort((a, b) => (int)(a.RelPosTick - b.RelPosTick).Value);
               break;

            case VSMNotifyType.DidInsert:
               // An inserted controller is added only when it lies inside the part, with both ends
               // included, and only while an active part exists. Its tick is based on the active
               // part's position.
               WIVSMMidiPart part = uiCtrl.Part;
               if (part != null)
               {
                  VSMAbsTick partMinTick = part.AbsPosTick;
                  VSMAbsTick partMaxTick = part.AbsEndTick;
                  if (vm.ActivePart != null)
                  {
                     if (!(controller.AbsPosTick < partMinTick || partMaxTick < controller.AbsPosTick))
                     {
                        BreakPoint hitControlParameter = new BreakPoint
                        {
                           Controller = controller,
                           RelPosTick = (VSMRelTick)(vm.ActivePart.AbsPosTick.Value + controller.RelPosTick.Value),
                           Value = controller.Value,
                           Minimum = MusicalEditorViewModel.GetMinControllerValue(ControlParameterType),
                           Maximum = MusicalEditorViewModel.GetMaxControllerValue(ControlParameterType),
                           IsSelected = controller.Selected,
                           ViewHeight = vm.ViewHeight
                        };

                        Canvas.SetLeft(hitControlParameter, hitControlParameter.RelPosTick.Value * vm.WidthPerTick);
                        Canvas.SetTop(hitControlParameter, 0);
                        uiCtrl.Ctrls.Add(hitControlParameter);
                     }
                  }

                  // The list is re-sorted even when no breakpoint was added.
                  uiCtrl.Ctrls.Sort((a, b) => (int)(a.RelPosTick - b.RelPosTick).Value);
               }

               break;
         }

         uiCtrl.InvalidateVisual();
      }

      /// <summary>
      /// Runs after the active track changes: brushes are set again on existing entries, then the
      /// lane is rebuilt. The grid, dark layers, XSynth labels, canvas scale and playhead are
      /// redrawn in that order, and finally the viewport is updated. It does nothing when the new
      /// track has no parts.
      /// </summary>
      private void UpdateActiveTrack()
      {
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return;
         }
         
         List<WIVSMMidiPart> parts = vm.ActiveTrack?.MidiParts;
         if (parts == null || parts.Count == 0)
         {
            return;
         }

         for (int i = 0; i < parts.Count; ++i)
         {
            UIControlParameter uiControlParameter = FindUIControlParameter(parts[i]);
            if (uiControlParameter != null)
            {
               uiControlParameter.BrushControl = brushControl;
               uiControlParameter.BrushControlSelected = brushControlSelected;
            }
         }

         CreateControlParameter(vm, ControlParameterType);
         DrawBaseCanvas(vm);
         UpdateOutsideActivePartLayer(vm);
         UpdateXSynthPrimaryVoiceName();
         UpdateXSynthesizableVoiceBanks();
         DrawControlParameterCanvas(vm);
         DrawSongPosition();
         vm.UpdateViewport();
      }

      /// <summary>
      /// The same sequence as UpdateActiveTrack, without resetting brushes and without needing
      /// parts. Without an active track the lane is emptied at the end.
      /// </summary>
      private void UpdateActivePart()
      {
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return;
         }

         CreateControlParameter(vm, ControlParameterType);
         DrawBaseCanvas(vm);
         UpdateOutsideActivePartLayer(vm);
         UpdateXSynthPrimaryVoiceName();
         UpdateXSynthesizableVoiceBanks();
         DrawControlParameterCanvas(vm);
         DrawSongPosition();
         if (vm.ActiveTrack == null)
         {
            ClearControlParameter();
         }
         vm.UpdateViewport();
      }

      /// <summary>
      /// Redraws everything that depends on horizontal or vertical scale: grid, dark layers,
      /// control positions and the playhead x. Then it removes the horizontal preview stretch set
      /// by the zoom property callback.
      /// </summary>
      private void UpdateZoomChanged()
      {
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return;
         }

         DrawBaseCanvas(vm);
         UpdateOutsideActivePartLayer(vm);
         RedrawControlParameterCanvas(vm);
         MoveSongPosition();
         vm.UpdateViewport();

         // The horizontal preview stretch is removed once the redraw at the new zoom is done.
         if (!scaleTransform.ScaleX.Equals(1))
         {
            scaleTransform.ScaleX = 1;
         }
      }

      /// <summary>
      /// Switches the lane to a new parameter type. Selection in the active part is cleared, both
      /// layers get the new range, and each part's start value and brushes are set again. The lane
      /// is then rebuilt and redrawn for the type, and the choice is stored. With no parts nothing
      /// changes and the choice is not stored.
      /// </summary>
      private void UpdateDisplayControlParameter(ControlParameterTypeEnum type)
      {
         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;

         List<WIVSMMidiPart> parts = vm?.ActiveTrack?.MidiParts;
         if (parts == null || parts.Count == 0)
         {
            return;
         }

         // All selection in the active part is cleared before the displayed type changes, so no
         // selection carries over to a different parameter.
         vm.SelectAllControlParametersInActivePart(false);

         int minimum = MusicalEditorViewModel.GetMinControllerValue(type);
         int maximum = MusicalEditorViewModel.GetMaxControllerValue(type);

         xUIControlParameters.ControlParameterType = type;
         xUIControlParameters.Minimum = minimum;
         xUIControlParameters.Maximum = maximum;
         for (int i = 0; i < parts.Count; ++i)
         {
            WIVSMMidiPart part = parts[i];
            if (part != null)
            {
               UIControlParameter uiControlParameter = FindUIControlParameter(part);
               if (uiControlParameter != null)
               {
                  // Each part's start value is computed again for the new type, because each type
                  // has its own controllers.
                  uiControlParameter.StartValue = GetPartStartBreakPointValue(part, type);
                  uiControlParameter.BrushControl = brushControl;
                  uiControlParameter.BrushControlSelected = brushControlSelected;
               }
            }
         }

         // The nominee layer gets the same type and range, so previews clamp like the lane.
         xUINomineeControlParameters.ControlParameterType = type;
         xUINomineeControlParameters.Minimum = minimum;
         xUINomineeControlParameters.Maximum = maximum;

         CreateControlParameter(vm, type);
         DrawBaseCanvas(vm);
         DrawControlParameterCanvas(vm);
         UpdateXSynthPrimaryVoiceName();
         UpdateXSynthesizableVoiceBanks();
         vm.UpdateViewport();

         // Stores the chosen type, which OpenParameterView reads back.
         UserSettings.Instance.RegisterControlParameterType((int)type);
      }

      /// <summary>
      /// Handles a resize of the parameter area. The playhead is always redrawn at the new height.
      /// If the height changed since the last full draw, the old drawing is stretched vertically
      /// and the grid, control positions and dark layers are redrawn.
      /// </summary>
      private void UpdateControlParameterAreaSizeChanged()
      {
         DrawSongPosition();

         MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
         if (vm == null)
         {
            return;
         }

         // Both layers take the new height even when no stretch follows.
         xUIControlParameters.ViewHeight = vm.ViewHeight;
         xUINomineeControlParameters.ViewHeight = vm.ViewHeight;
         // When the area is resized, the old drawing is stretched vertically by the height ratio.
         // Example: drawn at 100 and now 150 gives ScaleY 1.5. It is reset to 1 on the next full
         // draw.
         if (0 < drawnCanvasHeight && !(vm.ViewHeight).Equals(drawnCanvasHeight))
         {
            scaleTransform.ScaleY = vm.ViewHeight / drawnCanvasHeight;
            DrawBaseCanvas(vm);
            RedrawControlParameterCanvas(vm);
            UpdateOutsideActivePartLayer(vm);
            vm.UpdateViewport();
         }
      }

      /// <summary>
      /// Sets the control brushes again on every bar-type entry and redraws. Breakpoint types are
      /// left as they are. The whole canvas is redrawn once for each part found.
      /// </summary>
      private void UpdateTrackColor()
      {
         switch (ControlParameterType)
         {
            case ControlParameterTypeEnum.Velocity:
            case ControlParameterTypeEnum.Mouth:
               MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;

               List<WIVSMMidiPart> parts = vm?.ActiveTrack?.MidiParts;
               if (parts == null || parts.Count == 0)
               {
                  return;
               }

               for (int i = 0; i < parts.Count; ++i)
               {
                  UIControlParameter uiControlParameter = FindUIControlParameter(parts[i]);
                  if (uiControlParameter != null)
                  {
                     uiControlParameter.BrushControl = brushControl;
                     uiControlParameter.BrushControlSelected = brushControlSelected;

                     RedrawControlParameterCanvas(vm);
                     vm.UpdateViewport();
                  }
               }

               break;
         }
      }

      /// <summary>
      /// Returns the value in effect at the part's start. This is the value of the last controller
      /// before the part's start tick, or the type's default when there is none. Example:
      /// controllers at ticks 0, 400 and 800 with values 10, 20 and 30 and a part starting at 500
      /// give 20. A null part gives 0.
      /// </summary>
      private static int GetPartStartBreakPointValue(WIVSMMidiPart part, ControlParameterTypeEnum type)
      {
         if (part == null)
         {
            return 0;
         }

         int value = MusicalEditorViewModel.GetDefaultControllerValue(type);
         VSMAbsTick minTick = part.AbsPosTick;
         VSMControllerType vsmControlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(type);
         ulong numCtrlParam = part.GetNumController(vsmControlType);
         for (ulong i = 0; i < numCtrlParam; ++i)
         {
            WIVSMMidiController ctrlParam = part.GetController(vsmControlType, i);
            if (ctrlParam == null)
            {
               continue;
            }

            // Takes the value of the last controller before the part start. If there is none, the
            // type's default is used. This relies on controllers being in tick order.
            if (minTick <= ctrlParam.AbsPosTick)
            {
               break;
            }

            value = ctrlParam.Value;
         }

         return value;
      }

      /// <summary>
      /// X position for the XSynth labels, or null unless an active part, viewport and the XSynth
      /// type are all present. Example: a part from x 100 to 500 with the viewport's left edge at
      /// 250 gives 250. With the left edge at 50 or 600 it gives 100.
      /// </summary>
      private double? GetXSynthDispLeft()
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ParameterViewer?.ViewportRect() is Rect viewportRect
               && vm.ActivePart is WIVSMMidiPart part && ControlParameterType == ControlParameterTypeEnum.XSynth))
         {
            return null;
         }

         var partStartX = part.AbsBeginTick.Value * vm.WidthPerTick;
         var partEndX = part.AbsEndTick.Value * vm.WidthPerTick;
         // While the part's start is scrolled off to the left, the XSynth labels stick to the
         // viewport's left edge. Otherwise they sit at the part's start.
         return (partStartX <= viewportRect.Left && viewportRect.Left <= partEndX)
            ? Math.Max(partStartX, viewportRect.Left) : partStartX;
      }

      /// <summary>
      /// The view model refreshes the primary voice name first. The label is then placed and shown
      /// for XSynth, or collapsed otherwise.
      /// </summary>
      private void UpdateXSynthPrimaryVoiceName()
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ParameterViewer?.ViewportRect() is Rect viewportRect))
         {
            return;
         }

         vm.UpdateXSynthPrimaryVoiceName();
         if (ControlParameterType == ControlParameterTypeEnum.XSynth && GetXSynthDispLeft() is double left)
         {
            // Places the primary name at the bottom of the drawn area, measured up from the
            // viewport bottom by the label's height.
            double top = viewportRect.Bottom - (viewportRect.Height - vm.DrawHeight + xXSynthPrimaryVoiceName.ActualHeight);
            xXSynthPrimaryVoiceName.Margin = new Thickness(
               left + Design.UI.ControlParamter.xSynthVoiceNameMarginX, top + Design.UI.ControlParamter.xSynthVoiceNameMarginY, 0, 0);
            xXSynthPrimaryVoiceName.Visibility = Visibility.Visible;
         }
         else
         {
            xXSynthPrimaryVoiceName.Visibility = Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Only moves the primary name label. Its visibility stays as set by
      /// UpdateXSynthPrimaryVoiceName.
      /// </summary>
      private void RedrawXSynthPrimaryVoiceName()
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ParameterViewer?.ViewportRect() is Rect viewportRect))
         {
            return;
         }

         if (GetXSynthDispLeft() is double left)
         {
            double top = viewportRect.Bottom - (viewportRect.Height - vm.DrawHeight + xXSynthPrimaryVoiceName.ActualHeight);
            xXSynthPrimaryVoiceName.Margin = new Thickness(
               left + Design.UI.ControlParamter.xSynthVoiceNameMarginX, top + Design.UI.ControlParamter.xSynthVoiceNameMarginY, 0, 0);
         }
      }

      /// <summary>
      /// The view model refreshes the secondary name and bank list first. For XSynth with an active
      /// part and at least one bank, the picker and name label are placed at the top of the
      /// viewport. The current bank is selected, and either the picker or the name is shown
      /// depending on the tool. In every other case both are collapsed.
      /// </summary>
      private void UpdateXSynthesizableVoiceBanks()
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ParameterViewer?.ViewportRect() is Rect viewportRect))
         {
            return;
         }

         vm.UpdateXSynthSecondaryVoiceName();
         vm.UpdateXSynthesizableVoiceBanks();
         if (ControlParameterType == ControlParameterTypeEnum.XSynth && GetXSynthDispLeft() is double left)
         {
            WIVSMMidiPart activePart = vm.ActivePart;
            if (activePart != null && vm.XSynthesizableVoiceBanks.Count != 0)
            {
               xXSynthSecondaryVoiceBankComboBox.Margin = new Thickness(left, viewportRect.Top, 0, 0);
               xXSynthSecondaryVoiceName.Margin = new Thickness(
                  left + Design.UI.ControlParamter.xSynthVoiceNameMarginX,
                  viewportRect.Top + Design.UI.ControlParamter.xSynthVoiceNameMarginY, 0, 0);

               // The picker's selection follows the part's current bank. A missing bank matches an
               // empty ID.
               string activeBankID = activePart.SecondaryVoiceBank()?.CompID ?? string.Empty;
               foreach (KeyValuePair<string, string> bank in xXSynthSecondaryVoiceBankComboBox.Items)
               {
                  if (bank.Value == activeBankID)
                  {
                     xXSynthSecondaryVoiceBankComboBox.SelectedItem = bank;
                     break;
                  }
               }

               // In the Pencil and Line modes, which draw on the lane, the bank is shown as read-only
               // text. Other modes show the picker.
               switch (EditMode)
               {
                  case EditModeME.Pencil:
                  case EditModeME.Line:
                     xXSynthSecondaryVoiceBankComboBox.Visibility = Visibility.Collapsed;
                     xXSynthSecondaryVoiceName.Visibility = Visibility.Visible;

                     break;

                  default:
                     // The combo width is the widest rendering of the name plus the box's own
                     // height, which leaves a square for the drop-down button.
                     xXSynthSecondaryVoiceBankComboBox.Width = GetDisplayVoiceNameSize(activePart.SecondaryVoiceBank()).Width
                        + xXSynthSecondaryVoiceBankComboBox.Height;
                     xXSynthSecondaryVoiceBankComboBox.Visibility = Visibility.Visible;
                     xXSynthSecondaryVoiceName.Visibility = Visibility.Collapsed;
                     break;
               }

               return;
            }
         }
         
         xXSynthSecondaryVoiceBankComboBox.Visibility = Visibility.Collapsed;
         xXSynthSecondaryVoiceName.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// Only moves the bank picker and name label and picks which one shows for the current tool.
      /// It needs an active part, and its width uses the current bank's name. It does not change
      /// the selection or collapse both.
      /// </summary>
      private void RedrawXSynthesizableVoiceBanks()
      {
         if (!(DataContext is MusicalEditorViewModel vm && vm.ActivePart is WIVSMMidiPart activePart
               && vm.ParameterViewer?.ViewportRect() is Rect viewportRect))
         {
            return;
         }

         if (GetXSynthDispLeft() is double left)
         {
            xXSynthSecondaryVoiceBankComboBox.Margin = new Thickness(left, viewportRect.Top, 0, 0);
            xXSynthSecondaryVoiceName.Margin = new Thickness(
               left + Design.UI.ControlParamter.xSynthVoiceNameMarginX,
               viewportRect.Top + Design.UI.ControlParamter.xSynthVoiceNameMarginY, 0, 0);

            switch (EditMode)
            {
               case EditModeME.Pencil:
               case EditModeME.Line:
                  xXSynthSecondaryVoiceBankComboBox.Visibility = Visibility.Collapsed;
                  xXSynthSecondaryVoiceName.Visibility = Visibility.Visible;

                  break;

               default:
                  xXSynthSecondaryVoiceBankComboBox.Width = GetDisplayVoiceNameSize(activePart.SecondaryVoiceBank()).Width
                     + xXSynthSecondaryVoiceBankComboBox.Height;
                  xXSynthSecondaryVoiceBankComboBox.Visibility = Visibility.Visible;
                  xXSynthSecondaryVoiceName.Visibility = Visibility.Collapsed;
                  break;
            }
         }
      }

      /// <summary>
      /// Returns the largest width and height that the bank's name takes in any typeface of the
      /// combo box's font family. It uses the combo box's font size and the current DPI.
      /// </summary>
      private Size GetDisplayVoiceNameSize(VoiceBank voiceBank)
      {
         Size size = new Size(0, 0);
         string voiceName;
         // A missing bank or an empty name gives a size of 0 × 0.
         if (voiceBank == null || null == (voiceName = voiceBank.Name)
            || string.IsNullOrEmpty(voiceName))
         {
            return size;
         }
         // Measures the name in every typeface of the family and keeps the largest size, so the
         // box fits whichever face is used.
         IEnumerable<Typeface> typefaces = xXSynthSecondaryVoiceBankComboBox.FontFamily.GetTypefaces();
         foreach (Typeface typeFace in typefaces)
         {
            FormattedText formattedText = new FormattedText(voiceName, CultureInfo.CurrentCulture ,FlowDirection.LeftToRight,typeFace,xXSynthSecondaryVoiceBankComboBox.FontSize,xXSynthSecondaryVoiceBankComboBox.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            size.Width = Math.Max(size.Width, formattedText.Width);
            size.Height = Math.Max(size.Height, formattedText.Height);
         }

         return size;
      }

   }
}
