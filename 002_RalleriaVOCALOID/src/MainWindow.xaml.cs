using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウ。上にトラックエディタ、下のゾーンに音楽エディタ・波形エディタ・ミキサー、
    /// 右のゾーンにインスペクタとメディアブラウザを置きます。各区画は x*Host に差し込まれます。
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// レベルメーターを更新する間隔
        /// </summary>
        private static readonly TimeSpan LevelMeterInterval = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// 右のゾーンの幅
        /// </summary>
        private const double RightZoneWidth = 300.0;

        /// <summary>
        /// レベルメーターの更新を受ける処理
        /// </summary>
        public delegate void RefreshLevelMeterEventHandler();

        private event RefreshLevelMeterEventHandler RefreshLevelMeter;

        private readonly DispatcherTimer levelMeterTimer;

        /// <summary>
        /// 保存の確認をせずに閉じるとき (プラグインのホストが閉じるとき) に真
        /// </summary>
        private bool isGenuineClose;

        /// <summary>
        /// ビューモデル
        /// </summary>
        internal readonly MainViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();
            Icon = Assets.Icon;

            // _vm must exist before the Create* calls below, because they connect their divisions
            // to it.
            _vm = new MainViewModel();
            DataContext = _vm;

            CreateToolbar();
            CreateTrackEditorDivision();
            CreateMusicalEditorDivision();
            CreateWaveEditorDivision();
            CreateMixerDivision();
            CreateRightZone();
            BindCommands();
            // The shortcut managers are loaded before the key hook is installed.
            // ExecuteShortcutKey still returns quietly if no manager is present.
            App.LoadShortcutManagers();
            HookShortcutKeys();

            // 区画のビューモデルが共有する依存関係プロパティ (再生位置、ループ、自動スクロール ...) を結び付ける
            foreach (var host in new[] { xTrackEditorHost, xMusicalEditorHost, xWaveEditorHost, xMixerHost })
            {
                // This reads each host's Content, so all divisions must be created first. A host
                // whose DataContext is not a DependencyObject is skipped.
                if ((host.Content as FrameworkElement)?.DataContext is DependencyObject divisionViewModel)
                {
                    _vm.BindSharedProperties(divisionViewModel);
                }
            }

            xPencilTool_ToolGroupList.ItemsSource = new[] { EditMode.Pencil, EditMode.Line };
            // This only sets what each zone will show. Visibility changes only through
            // ShowLowerZone, ShowRightZone and the Hide methods.
            LowerZoneKind = LowerZoneKindEnum.Musical;
            RightZoneType = RightZoneTypeEnum.Empty;

            // The timer is not started here. It runs from the first render (OnContentRendered)
            // until OnClosed.
            levelMeterTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = LevelMeterInterval };
            levelMeterTimer.Tick += (s, e) => RefreshLevelMeter?.Invoke();

            // 出しているインスペクタを、アクティブなパートと選ばれたノートに合わせる
            _vm.UpdateViewModelEvent += (kind, addition) =>
            {
                // This parses as (kind is A or B) && IsInspectorShown, so a hidden right zone or a
                // shown media browser is left as it is.
                if (kind is UpdateViewModelKind.ActivePartChanged or UpdateViewModelKind.SelectionStateChanged && IsInspectorShown)
                {
                    ShowInspector();
                }
            };

            Loaded += OnLoaded;
            ContentRendered += OnContentRendered;
            Closing += OnClosing;
            Closed += OnClosed;
        }

        #region 区画の作成 (各区画のファイルが実装します)

        partial void CreateToolbar();

        partial void CreateTrackEditorDivision();

        partial void CreateMusicalEditorDivision();

        partial void CreateWaveEditorDivision();

        partial void CreateMixerDivision();

        partial void CreateRightZone();

        partial void BindCommands();

        partial void HookShortcutKeys();

        /// <summary>
        /// 右のゾーンに出す内容を切り替えます。
        /// </summary>
        partial void ShowRightZoneContent(RightZoneTypeEnum type);

        #endregion

        public MainViewModel MainViewModel => _vm;

        /// <summary>
        /// 開いているプロジェクトのパス
        /// </summary>
        public string DocumentPath => App.Shared?.Document?.DocumentUri?.LocalPath ?? string.Empty;

        #region 下のゾーン

        /// <summary>
        /// 下のゾーンに出している (隠しているなら、次に出す) もの
        /// </summary>
        public LowerZoneKindEnum LowerZoneKind { get; private set; }

        /// <summary>
        /// Hidden means anything but Visible. LowerZoneKind keeps its value while the zone is
        /// hidden.
        /// </summary>
        public bool IsLowerZoneHidden => xLowerZone.Visibility != Visibility.Visible;

        /// <summary>
        /// エディタ (音楽エディタ、波形エディタ、編集するパートの無い空のエディタ) が出ているか
        /// </summary>
        public bool IsEditorShown => !IsLowerZoneHidden && LowerZoneKind != LowerZoneKindEnum.Mixer;

        public bool IsMixerBrowserShown => !IsLowerZoneHidden && LowerZoneKind == LowerZoneKindEnum.Mixer;

        /// <summary>
        /// アクティブなパートを編集するエディタの種類
        /// </summary>
        public EditorType EditorType => _vm.ActivePart switch
        {
            WIVSMMidiPart => EditorType.Musical,
            WIVSMAudioPart => EditorType.Wave,
            _ => EditorType.Empty,
        };

        /// <summary>
        /// 下のゾーンに kind を出します。focus が真なら出したものにフォーカスを移します。
        /// </summary>
        public void ShowLowerZone(LowerZoneKindEnum kind, bool focus = true)
        {
            LowerZoneKind = kind;
            xMusicalEditorHost.Visibility = kind == LowerZoneKindEnum.Musical ? Visibility.Visible : Visibility.Collapsed;
            xWaveEditorHost.Visibility = kind == LowerZoneKindEnum.Wave ? Visibility.Visible : Visibility.Collapsed;
            xMixerHost.Visibility = kind == LowerZoneKindEnum.Mixer ? Visibility.Visible : Visibility.Collapsed;
            xLowerZone.Visibility = Visibility.Visible;
            xMainGridSplitter.Visibility = Visibility.Visible;
            // The height is restored from the user settings every time the zone is shown.
            xLowerZoneRow.Height = new GridLength(UserSettings.Instance.LowerZoneHeight);
            if (focus)
            {
                var host = kind switch
                {
                    LowerZoneKindEnum.Musical => xMusicalEditorHost,
                    LowerZoneKindEnum.Wave => xWaveEditorHost,
                    LowerZoneKindEnum.Mixer => xMixerHost,
                    _ => null,
                };
                (host?.Content as UIElement)?.Focus();
            }
            // This keeps the toolbar toggle buttons and command states in step with the zones.
            OnZonesChanged();
        }

        /// <summary>
        /// 下のゾーンを隠します。focusTrackEditor が真ならトラックエディタにフォーカスを移します。
        /// </summary>
        public void HideLowerZone(bool focusTrackEditor = false)
        {
            // The height is saved before collapsing. Afterwards ActualHeight would be 0, and the
            // saved height would be lost.
            if (!IsLowerZoneHidden && xLowerZoneRow.ActualHeight > 0)
            {
                UserSettings.Instance.RegisterLowerZoneHeight(xLowerZoneRow.ActualHeight);
            }
            xLowerZone.Visibility = Visibility.Collapsed;
            xMainGridSplitter.Visibility = Visibility.Collapsed;
            // The row height goes to 0 as well, so the track editor takes the freed space.
            xLowerZoneRow.Height = new GridLength(0);
            if (focusTrackEditor)
            {
                (xTrackEditorHost.Content as UIElement)?.Focus();
            }
            OnZonesChanged();
        }

        private void OnMainGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A drag down to 0 is not stored, so the next ShowLowerZone does not open at zero
            // height.
            if (xLowerZoneRow.ActualHeight > 0)
            {
                UserSettings.Instance.RegisterLowerZoneHeight(xLowerZoneRow.ActualHeight);
            }
        }

        #endregion

        #region 右のゾーン

        /// <summary>
        /// 右のゾーンに出している (隠しているなら、次に出す) もの
        /// </summary>
        public RightZoneTypeEnum RightZoneType { get; private set; }

        public bool IsRightZoneHidden => xRightZoneHost.Visibility != Visibility.Visible;

        public bool IsMediaBrowserShown => !IsRightZoneHidden && RightZoneType == RightZoneTypeEnum.MediaBrowser;

        /// <summary>
        /// Every non-browser type counts as an inspector, including Empty.
        /// </summary>
        public bool IsInspectorShown => !IsRightZoneHidden && RightZoneType != RightZoneTypeEnum.MediaBrowser;

        /// <summary>
        /// 出しているインスペクタの種類
        /// </summary>
        public InspectorTypeEnum InspectorType => RightZoneType switch
        {
            RightZoneTypeEnum.MidiPartInspector => InspectorTypeEnum.MidiPart,
            RightZoneTypeEnum.AudioPartInspector => InspectorTypeEnum.AudioPart,
            RightZoneTypeEnum.NoteInspector => InspectorTypeEnum.Note,
            _ => InspectorTypeEnum.Empty,
        };

        public void ShowMediaBrowser() => ShowRightZone(RightZoneTypeEnum.MediaBrowser);

        /// <summary>
        /// アクティブなパート (と選ばれたノート) に合うインスペクタを出します。
        /// </summary>
        public void ShowInspector()
        {
            var type = _vm.ActivePart switch
            {
                WIVSMMidiPart midiPart when midiPart.HasSelectedNote => RightZoneTypeEnum.NoteInspector,
                WIVSMMidiPart => RightZoneTypeEnum.MidiPartInspector,
                WIVSMAudioPart => RightZoneTypeEnum.AudioPartInspector,
                _ => RightZoneTypeEnum.Empty,
            };
            ShowRightZone(type);
            // ノートインスペクタは出ている間しか描かないので、出したときに選ばれたノートに合わせる
            if (type == RightZoneTypeEnum.NoteInspector)
            {
                _vm.MusicalEditorVM?.DoUpdateView(this, MusicalEditor.UpdateViewTypeFlag.RefreshNoteInspector);
            }
        }

        public void HideRightZone()
        {
            xRightZoneHost.Visibility = Visibility.Collapsed;
            // Collapsing the host alone would leave the fixed 300 width column as a gap.
            xRightZoneColumn.Width = new GridLength(0);
            OnZonesChanged();
        }

        private void ShowRightZone(RightZoneTypeEnum type)
        {
            RightZoneType = type;
            // The pane visibilities are set before the host is shown, so the previous pane never
            // shows.
            ShowRightZoneContent(type);
            xRightZoneHost.Visibility = Visibility.Visible;
            xRightZoneColumn.Width = new GridLength(RightZoneWidth);
            OnZonesChanged();
        }

        #endregion

        /// <summary>
        /// ゾーンの表示が変わったとき、コマンドの状態 (チェック) を問い直させ、ツールバーの表示切り替えボタンを合わせます。
        /// </summary>
        private void OnZonesChanged()
        {
            // CanExecute and the checked states depend on these zone flags, so WPF is asked to
            // query them again.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            // This is skipped while the toolbar does not exist yet.
            if (xToolbar is { } toolbar)
            {
                toolbar.xShowEditButton.IsChecked = IsEditorShown;
                toolbar.xShowMixerButton.IsChecked = IsMixerBrowserShown;
                toolbar.xShowMediaButton.IsChecked = IsMediaBrowserShown;
                toolbar.xShowInspectorButton.IsChecked = IsInspectorShown;
            }
        }

        /// <summary>
        /// ツールバーから開くペンツールの一覧を閉じます。
        /// </summary>
        public void HideToolGroupList() => xPencilTool_ToolGroupList.Visibility = Visibility.Hidden;

        private void OnPencilToolGroupListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (xPencilTool_ToolGroupList.SelectedItem is EditMode mode)
            {
                _vm.EditorMode.ChangeMode(mode);
                // Clearing the selection fires this handler again. That pass finds no EditMode and
                // only hides the list.
                xPencilTool_ToolGroupList.SelectedItem = null;
            }
            HideToolGroupList();
        }

        #region レベルメーター

        /// <summary>
        /// Handlers run on each timer tick, every 50 ms, on the UI thread.
        /// </summary>
        public void AddRefreshLevelMeterEventHandler(RefreshLevelMeterEventHandler handler) => RefreshLevelMeter += handler;

        public void RemoveRefreshLevelMeterEventHandler(RefreshLevelMeterEventHandler handler) => RefreshLevelMeter -= handler;

        #endregion

        #region 表示・終了

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            // The reciprocal is stored. At 150% scaling DpiScaleX is 1.5, so the factor is 1/1.5 ≈
            // 0.667.
            App.DpiScaleFactor = new Point(1.0 / dpi.DpiScaleX, 1.0 / dpi.DpiScaleY);
            _vm.UpdateViewModel(UpdateViewModelKind.InitializeViewModel, null);
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            App.DpiScaleFactor = new Point(1.0 / newDpi.DpiScaleX, 1.0 / newDpi.DpiScaleY);
        }

        /// <summary>
        /// 初めて描画されたら、ドキュメントを開いて各エディタに結び付けます。
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so the refresh and the timer start happen only on
            // the first render.
            ContentRendered -= OnContentRendered;
            _vm.Refresh();
            App.ContentRenderDone = true;
            levelMeterTimer.Start();
        }

        /// <summary>
        /// 保存の確認をせずに閉じます (プラグインのホストがウィンドウを破棄するとき)。
        /// </summary>
        public void GenuinClose()
        {
            // The flag is set before Close, so OnClosing skips both the hide path and the save
            // prompt.
            isGenuineClose = true;
            Close();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (isGenuineClose)
            {
                return;
            }
            // プラグインではウィンドウを閉じても隠すだけで、プロジェクトはホストが持ち続ける
            if (App.AudioPlayer is { } audioPlayer && audioPlayer.ConnectMode != VEConnectMode.StandAlone)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            // This runs even if the user then cancels the close at the prompt.
            _vm.ClearTemporarySettings();
            if (!_vm.ConfirmSaveBeforeClose())
            {
                e.Cancel = true;
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            levelMeterTimer.Stop();
            _vm.RegisterViewSettings();
            _vm.Close();
            App.ContentRenderDone = false;
            // Only stand-alone mode shuts the application down. With no AudioPlayer it does not
            // shut down either.
            if (App.AudioPlayer is { ConnectMode: VEConnectMode.StandAlone })
            {
                Application.Current?.Shutdown();
            }
        }

        #endregion
    }
}
