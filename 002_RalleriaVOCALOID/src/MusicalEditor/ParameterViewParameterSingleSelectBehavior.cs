/*
 * Handles a plain click on a control parameter while the inherited Mode is ParameterSingleSelect.
 * A left release clears note selection and makes the clicked bar or breakpoint the only selected
 * control parameter in the active track. A right release changes selection only when the clicked
 * item is not already selected, which leaves an existing multi-selection intact. All changes run
 * inside a SelectionNotifier scope over the sequence. Both handlers return Mode to Idle and
 * release capture, and losing capture also resets Mode.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewParameterSingleSelectBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp += OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp -= OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region Event handler

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }

            // A missing view model, sequence or active part abandons the click with no selection
            // change or view update.
            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            Sequence? seq;
            if (viewModel == null || (seq = viewModel.Sequence) == null || viewModel.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // Selection edits and view updates happen inside the notifier's scope; the mode reset
            // and capture release also run before it is disposed.
            using (new SelectionNotifier(seq))
            {
                // A left click always clears note selection in the active track first, even when
                // the pointer hits no parameter.
                seq.SelectAllNotesInActiveTrack(false);
                viewModel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);

                Point p = e.GetPosition(AssociatedObject);
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    Bar? bar = AssociatedObject.FindBarParameter(p);
                    if (bar != null)
                    {
                        // Other control parameters in the active track are cleared only when
                        // something was hit, so a click on empty space keeps the current parameter
                        // selection.
                        viewModel.SelectAllControlParametersInActiveTrack(false);
                        if (!bar.IsSelected)
                        {
                            bar.IsSelected = true;
                        }
                    }
                }
                else
                {
                    BreakPoint? bpp = AssociatedObject.FindBreakPointParameter(p);
                    if (bpp != null)
                    {
                        viewModel.SelectAllControlParametersInActiveTrack(false);
                        WIVSMMidiController? c = bpp.Controller;
                        // A breakpoint whose Controller is null is left unselected, though the
                        // track's parameter selection has already been cleared.
                        if (c != null && !c.Selected)
                        {
                            c.Selected = true;
                        }
                    }
                }

                viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            Sequence? seq;
            if (viewModel == null || (seq = viewModel.Sequence) == null || viewModel.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            using (new SelectionNotifier(seq))
            {
                Point p = e.GetPosition(AssociatedObject);
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    Bar? bar = AssociatedObject.FindBarParameter(p);
                    // A right click on an unselected bar replaces the whole selection with that
                    // bar. This clears notes in the active track and control parameters in the
                    // active part, which is a narrower scope than the left-click clearing.
                    if (bar != null && !bar.IsSelected)
                    {
                        seq.SelectAllNotesInActiveTrack(false);
                        viewModel.SelectAllControlParametersInActivePart(false);
                        bar.IsSelected = true;
                    }
                }
                else
                {
                    BreakPoint? bpp = AssociatedObject.FindBreakPointParameter(p);
                    if (bpp != null)
                    {
                        WIVSMMidiController? c = bpp.Controller;
                        // A right click on an already selected breakpoint, or on empty space,
                        // leaves every selection as it is.
                        if (c != null && !c.Selected)
                        {
                            seq.SelectAllNotesInActiveTrack(false);
                            viewModel.SelectAllControlParametersInActivePart(false);
                            c.Selected = true;
                        }
                    }
                }

                // A single update flag covers both notes and parameters, since a right click can
                // change both.
                viewModel.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
