using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ミュージカルエディタの操作モードを表すクラス。
    /// トラックエディタの EditorMode と同じ作りで、一時的な鉛筆ツールに加えて一時的なエモーションツールを持つ。
    /// </summary>
    public class EditorModeME : INotifyPropertyChanged
    {
        /// <summary>
        /// 内部状態を表す列挙型。
        /// </summary>
        private enum InternalState : ushort
        {
            /// <summary>
            /// Requested* states mean the switch or release is waiting for the mouse operation to
            /// finish.
            /// </summary>
            Normal = 0,

            /// <summary>
            /// Each tool has set-requested, release-requested and active states. Only one temporary
            /// tool can be in play at a time.
            /// </summary>
            RequestedSetTemporaryPencilTool = 1,
            RequestedReleaseTemporaryPencilTool = 2,
            TemporaryPencilTool = 3,

            RequestedSetTemporaryEmotionTool = 4,
            RequestedReleaseTemporaryEmotionTool = 5,
            TemporaryEmotionTool = 6,
        }

        /// <summary>
        /// Pencil and Line are remembered as the paint tool group mode, and Pitch, PitchPencil and
        /// PitchEraser as the pitch tool group mode; other modes leave both unchanged.
        /// </summary>
        private EditModeME mode = EditModeME.Arrow;
        public EditModeME Mode
        {
            get => this.mode;
            set
            {
                // Mode itself raises no PropertyChanged. Only ChangeMode notifies.
                mode = value;
                switch (mode)
                {
                    case EditModeME.Pencil:
                    case EditModeME.Line:
                        this.PaintToolGroupMode = this.mode;
                        break;
                    case EditModeME.Pitch:
                    case EditModeME.PitchPencil:
                    case EditModeME.PitchEraser:
                        this.PitchToolGroupMode = this.mode;
                        break;
                }

                // The view update is posted at Background priority, so it runs after the current
                // input has been handled.
                if (Application.Current?.MainWindow is MainWindow w && w.DataContext is MainViewModel vm && vm.MusicalEditorVM is MusicalEditorViewModel musicalEditorVM)
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        musicalEditorVM.DoUpdateView(this, UpdateViewTypeFlag.EditModeChanged, null, null);
                    }, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Modes outside the paint group are ignored, so the group never holds a non-paint mode.
        /// </summary>
        public void RestorePaintToolGroupMode(EditModeME mode)
        {
            switch (mode)
            {
                case EditModeME.Pencil:
                case EditModeME.Line:
                    this.PaintToolGroupMode = mode;
                    break;
            }
        }

        /// <summary>
        /// Modes outside the pitch group are ignored, so PitchToolGroupMode always stays Pitch,
        /// PitchPencil or PitchEraser.
        /// </summary>
        public void RestorePitchToolGroupMode(EditModeME mode)
        {
            switch (mode)
            {
                case EditModeME.Pitch:
                case EditModeME.PitchPencil:
                case EditModeME.PitchEraser:
                    this.PitchToolGroupMode = mode;
                    break;
            }
        }

        public EditModeME PaintToolGroupMode { get; private set; } = EditModeME.Pencil;

        public EditModeME PitchToolGroupMode { get; private set; } = EditModeME.Pitch;

        private InternalState internalState;

        /// <summary>
        /// The tool switch waits while a mouse operation is running; setting this back to true
        /// applies the pending request.
        /// </summary>
        private bool isIdleMouseOperation = true;
        public bool IsIdleMouseOperation
        {
            set
            {
                // Only a change acts here. Setting true while already idle does not apply
                // anything.
                if (isIdleMouseOperation != value)
                {
                    isIdleMouseOperation = value;
                    if (isIdleMouseOperation)
                    {
                        // Pending requests are applied at Background priority, after the current
                        // input has been handled.
                        switch (internalState)
                        {
                            case InternalState.RequestedSetTemporaryPencilTool:
                                Application.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    // internalState stays at its requested value until this posted
                                    // action runs.
                                    this.internalState = InternalState.TemporaryPencilTool;
                                    ChangeMode(EditModeME.Pencil);
                                }, DispatcherPriority.Background);
                                break;
                            case InternalState.RequestedSetTemporaryEmotionTool:
                                Application.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    this.internalState = InternalState.TemporaryEmotionTool;
                                    ChangeMode(EditModeME.Emotion);
                                }, DispatcherPriority.Background);
                                break;
                            case InternalState.RequestedReleaseTemporaryPencilTool:
                            case InternalState.RequestedReleaseTemporaryEmotionTool:
                                Application.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    this.internalState = InternalState.Normal;
                                    // prevEditMode is read when the action runs, not when it is
                                    // posted.
                                    ChangeMode(prevEditMode);

                                    // Reset to Arrow so a later release without a saved mode
                                    // returns to Arrow.
                                    this.prevEditMode = EditModeME.Arrow;
                                }, DispatcherPriority.Background);
                                break;
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private EditModeME prevEditMode;

        public void Initialize()
        {
            // Initialize drops any pending request without waiting for idle.
            this.internalState = InternalState.Normal;

            this.prevEditMode = EditModeME.Arrow;
            ChangeMode(EditModeME.Arrow);
        }

        public void ChangeMode(EditModeME mode)
        {
            this.Mode = mode;
            // Notifies even when the mode is unchanged, so bindings always refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mode)));
        }

        public bool RequestSetTemporaryPencilTool()
        {
            return RequestSetTemporaryTool(EditModeME.Pencil, InternalState.TemporaryPencilTool, InternalState.RequestedSetTemporaryPencilTool);
        }

        public bool RequestReleaseTemporaryPencilTool()
        {
            return RequestReleaseTemporaryTool(InternalState.TemporaryPencilTool, InternalState.RequestedSetTemporaryPencilTool, InternalState.RequestedReleaseTemporaryPencilTool);
        }

        public bool RequestSetTemporaryEmotionTool()
        {
            return RequestSetTemporaryTool(EditModeME.Emotion, InternalState.TemporaryEmotionTool, InternalState.RequestedSetTemporaryEmotionTool);
        }

        public bool RequestReleaseTemporaryEmotionTool()
        {
            return RequestReleaseTemporaryTool(InternalState.TemporaryEmotionTool, InternalState.RequestedSetTemporaryEmotionTool, InternalState.RequestedReleaseTemporaryEmotionTool);
        }

        /// <summary>
        /// Returns false when there is nothing to do: the tool is already the temporary one or
        /// another request is active.
        /// </summary>
        private bool RequestSetTemporaryTool(EditModeME tool, InternalState active, InternalState requested)
        {
            if (this.Mode == tool)
            {
                return false;
            }
            // Any non-Normal state, including a pending release, blocks a new temporary tool.
            if (this.internalState != InternalState.Normal)
            {
                return false;
            }

            // The mode to restore is saved now, even when the switch is deferred.
            this.prevEditMode = this.Mode;
            // When idle the switch happens now. Otherwise it waits until IsIdleMouseOperation
            // becomes true.
            if (this.isIdleMouseOperation)
            {
                this.internalState = active;
                ChangeMode(tool);
            }
            else
            {
                this.internalState = requested;
            }
            return true;
        }

        /// <summary>
        /// Only the temporary tool that was set (or requested) can be released by its own release
        /// request.
        /// </summary>
        private bool RequestReleaseTemporaryTool(InternalState active, InternalState requested, InternalState releaseRequested)
        {
            // Releasing a tool that is not the active one, such as the pencil while the emotion
            // tool is held, returns false.
            if (this.internalState != active && this.internalState != requested)
            {
                return false;
            }

            // Released while still only requested: the mode is restored to prevEditMode, which was
            // saved at request time.
            if (this.isIdleMouseOperation)
            {
                this.internalState = InternalState.Normal;
                ChangeMode(prevEditMode);

                this.prevEditMode = EditModeME.Arrow;
            }
            else
            {
                // While the mouse is busy, the temporary tool stays until idle.
                this.internalState = releaseRequested;
            }
            return true;
        }

        /// <summary>
        /// Returns straight to the saved mode even if a request is still pending, with no wait for
        /// idle.
        /// </summary>
        public void ClearTemporarySettings()
        {
            if (this.internalState == InternalState.Normal)
            {
                return;
            }

            this.internalState = InternalState.Normal;
            ChangeMode(prevEditMode);

            this.prevEditMode = EditModeME.Arrow;
        }
    }
}
