/*
 * Tracks the editor's edit mode and a temporary switch to the Pencil tool, which is undone by
 * restoring the previous mode. A switch or release asked for while a mouse operation is in
 * progress is only recorded in internalState. It is carried out once IsIdleMouseOperation is set
 * to true, through a Background-priority dispatcher callback. Every mode change made here goes
 * through ChangeMode, which raises PropertyChanged for Mode. The Mode setter itself queues a view
 * refresh on the main view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// エディタ操作モードを表すクラス。
    /// </summary>
    public class EditorMode : INotifyPropertyChanged
    {
        /// <summary>
        /// 内部状態を表す列挙型。
        /// </summary>
        private enum InternalState : ushort
        {
            Normal = 0,

            /// <summary>
            /// The Requested states mean the switch or release was asked for while the mouse was
            /// busy; the IsIdleMouseOperation setter turns them into TemporaryPencilTool or Normal.
            /// </summary>
            RequestedSetTemporaryPencilTool = 1,
            RequestedReleaseTemporaryPencilTool = 2,

            TemporaryPencilTool = 3
        }

        /// <summary>
        /// Only Line and Pencil are remembered as the paint tool group mode, so other modes leave
        /// it unchanged.
        /// </summary>
        private EditMode mode = EditMode.Pencil;
        /// <summary>
        /// Assigning Mode directly updates PaintToolGroupMode and the view but raises no
        /// PropertyChanged; ChangeMode adds that notification.
        /// </summary>
        public EditMode Mode
        {
            get => this.mode;
            set
            {
                mode = value;
                switch (mode)
                {
                    case EditMode.Line:
                    case EditMode.Pencil:
                        this.PaintToolGroupMode = this.mode;
                        break;
                }

                // The refresh is posted only when the main window is a MainWindow whose
                // DataContext is a MainViewModel; otherwise the mode still changes with no view
                // update.
                if (Application.Current?.MainWindow is MainWindow w && w.DataContext is MainViewModel vm)
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        vm.DoUpdateView(this, UpdateViewTypeFlag.EditModeChanged, null, null);
                    }, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Sets the remembered paint tool without touching Mode; any mode other than Line or Pencil
        /// is ignored.
        /// </summary>
        public void RestorePaintToolGroupMode(EditMode mode)
        {
            switch (mode)
            {
                case EditMode.Line:
                case EditMode.Pencil:
                    this.PaintToolGroupMode = mode;
                    break;
            }
        }

        public EditMode PaintToolGroupMode { get; private set; } = EditMode.Pencil;

        private InternalState internalState;

        private bool isIdleMouseOperation { get; set; } = true;
        public bool IsIdleMouseOperation
        {
            set
            {
                // Acts only on a change of value, and only the change to true runs a pending
                // request.
                if (isIdleMouseOperation != value)
                {
                    isIdleMouseOperation = value;
                    if (isIdleMouseOperation)
                    {
                        if (internalState == InternalState.RequestedSetTemporaryPencilTool)
                        {
                            // The callback sets its target state without reading internalState
                            // again when it runs.
                            Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                this.internalState = InternalState.TemporaryPencilTool;
                                ChangeMode(EditMode.Pencil);
                            }, DispatcherPriority.Background);
                        }
                        else if (internalState == InternalState.RequestedReleaseTemporaryPencilTool)
                        {
                            Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                this.internalState = InternalState.Normal;
                                ChangeMode(prevEditMode);

                                this.prevEditMode = EditMode.Arrow;
                            }, DispatcherPriority.Background);
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Holds the mode that the temporary Pencil replaced; Initialize and every restore set it
        /// back to Arrow.
        /// </summary>
        private EditMode prevEditMode;

        /// <summary>
        /// Drops any temporary Pencil state without restoring it and sets the mode to Arrow.
        /// </summary>
        public void Initialize()
        {
            #region when opening a new song, set the internal state.

            this.internalState = InternalState.Normal;

            this.prevEditMode = EditMode.Arrow;
            ChangeMode(EditMode.Arrow);

            #endregion
        }

        public void ChangeMode(EditMode mode)
        {
            this.Mode = mode;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mode)));
        }

        /// <summary>
        /// Returns false when the mode is already Pencil or another temporary switch is active or
        /// pending. Example: with Mode Arrow and the mouse idle, this gives state
        /// TemporaryPencilTool, prevEditMode Arrow and Mode Pencil at once. With the mouse busy,
        /// only the state and prevEditMode change, and Mode stays Arrow until the mouse is idle.
        /// </summary>
        public bool RequestSetTemporaryPencilTool()
        {
            if (this.Mode == EditMode.Pencil)
            {
                return false;
            }
            if (this.internalState != InternalState.Normal)
            {
                return false;
            }

            if (this.isIdleMouseOperation)
            {
                this.internalState = InternalState.TemporaryPencilTool;

                this.prevEditMode = this.Mode;
                ChangeMode(EditMode.Pencil);
            }
            else
            {
                this.internalState = InternalState.RequestedSetTemporaryPencilTool;

                this.prevEditMode = this.Mode;
            }
            return true;
        }

        /// <summary>
        /// Returns false only when no temporary switch is active or pending. If a set request is
        /// still pending and the mouse is busy, the state becomes
        /// RequestedReleaseTemporaryPencilTool. On idle the previous mode is then restored and
        /// Pencil is never shown.
        /// </summary>
        public bool RequestReleaseTemporaryPencilTool()
        {
            if (this.internalState == InternalState.Normal)
            {
                return false;
            }

            if (this.isIdleMouseOperation)
            {
                this.internalState = InternalState.Normal;
                ChangeMode(prevEditMode);

                this.prevEditMode = EditMode.Arrow;
            }
            else
            {
                this.internalState = InternalState.RequestedReleaseTemporaryPencilTool;
            }
            return true;
        }

        /// <summary>
        /// Restores the previous mode at once, whatever the mouse state.
        /// </summary>
        public void ClearTemporarySettings()
        {
            if (this.internalState == InternalState.Normal)
            {
                return;
            }

            this.internalState = InternalState.Normal;
            ChangeMode(prevEditMode);

            this.prevEditMode = EditMode.Arrow;
        }
    }
}
