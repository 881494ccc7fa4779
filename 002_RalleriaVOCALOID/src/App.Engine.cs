using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Ralleria.VOCALOID.DSE;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VLC;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSGKit;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.VST;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// エンジン (歌声合成、オーディオ、データベース、メディア、スタイル、Lua) の起動と終了、単体起動の流れ。
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// 二重起動したとき、後から起動した側が開くファイルを渡すパイプ
        /// </summary>
        private static string PipeName => Identifier.Application.AppID;

        /// <summary>
        /// 後から起動した側が、パイプでファイルを渡し終えるまで待つ時間
        /// </summary>
        private static readonly TimeSpan PipeHandOverWait = TimeSpan.FromSeconds(3);

        /// <summary>
        /// エンジンがタイマーのメッセージを送るウィンドウ
        /// </summary>
        private static Window engineWindow;

        /// <summary>
        /// 開いているドキュメント
        /// </summary>
        public Document Document { get; set; }

        public static AudioPlayer AudioPlayer { get; private set; }

        public static WEffectEngine EffectEngine { get; private set; }

        public static WIVSMSequenceManager SequenceManager { get; private set; }

        public static LuaManager LuaManager { get; private set; }

        /// <summary>
        /// プラグインとして動いているときの、ホストとの窓口 (単体起動では null)
        /// </summary>
        public static VSTPluginController PluginController { get; private set; }

        /// <summary>
        /// システムのショートカットキープリセット
        /// </summary>
        public static List<ShortcutManager> SystemShortcutManagers { get; private set; }

        /// <summary>
        /// 使用中のショートカットキー
        /// </summary>
        public static ShortcutManager CurrentShortcutManager { get; set; }

        /// <summary>
        /// プラグインの起動で、ホストのプロセスにアプリケーションを作り、リソース (App.xaml) を読み込みます。
        /// 既にあればそれを返します。
        /// </summary>
        public static App CreateAndLoadResource(VSTPluginController controller)
        {
            // The controller is replaced even when an existing application is returned, so a later
            // plug-in start always talks to its own host.
            PluginController = controller;
            if (Current is App current)
            {
                return current;
            }
            var app = new App();
            app.InitializeComponent();
            return app;
        }

        /// <summary>
        /// オーディオエンジンを起動します。0 が成功です。window はエンジンがタイマーのメッセージを送るウィンドウで、
        /// null なら見えないウィンドウを作ります。
        /// </summary>
        public static int InitEngine(VEConnectMode connectMode, Window window)
        {
            // AudioPlayer is set only after a successful start, so a second call returns 0 and
            // ignores the window argument.
            if (AudioPlayer != null)
            {
                return 0;
            }
            try
            {
                // Only a HiddenWindow made here is ever closed by CloseEngineWindow; a window
                // passed in stays owned by the caller.
                engineWindow = window ?? new HiddenWindow();
                // WPF makes the first window the app's MainWindow; the plug-in start (SetActive) relies on it staying null
                if (Current?.MainWindow == engineWindow)
                {
                    Current.MainWindow = null;
                }
                // EnsureHandle creates the native handle without showing the window, and the
                // engine needs that handle before Initialize.
                var hwnd = new WindowInteropHelper(engineWindow).EnsureHandle();
                VEAudioEngine.Initialize(hwnd);
                var audioPlayer = new AudioPlayer(connectMode);
                // On a failed start the engine and hidden window are torn down and AudioPlayer
                // stays null, so a later call starts from scratch.
                if (audioPlayer.StartResult != 0)
                {
                    VEAudioEngine.Terminate();
                    CloseEngineWindow();
                    // The caller treats any nonzero value as failure.
                    return (int)audioPlayer.StartResult;
                }
                AudioPlayer = audioPlayer;
                return 0;
            }
            catch (DllNotFoundException)
            {
                // -1 means the native engine library could not be loaded; other exceptions are not
                // caught here.
                CloseEngineWindow();
                return -1;
            }
        }

        /// <summary>
        /// エンジンのために作った見えないウィンドウを閉じます。
        /// </summary>
        private static void CloseEngineWindow()
        {
            if (engineWindow is HiddenWindow hidden)
            {
                hidden.Close();
            }
            engineWindow = null;
        }

        /// <summary>
        /// エンジン以外のモジュール (シーケンス、データベース、メディア、スタイル、Lua、エフェクト、
        /// 接続キー) を用意します。失敗したらエラーを表示してその理由を返します。
        /// </summary>
        public static ModuleResult InitializeModule(SplashWindow splash)
        {
            var appID = Identifier.Application.AppID;
            var appVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;

            // Every module is created only while it is null and stored only on success. A call
            // after a failure reuses what was made and resumes at the module that failed.
            SequenceManager ??= WVSMModuleIF.CreateManager(appID, appVersion);
            if (SequenceManager == null)
            {
                return Fail(splash, VOCALOID.Properties.Resources.MsgBox_VSMInitialization_Error, ModuleResult.SequenceManagerError);
            }
            Yvs = SequenceManager.Yvs;
            MainViewModel.CacheCapacity = CacheCapacity.GetBytes(CacheCapacity.OptionFromUserSettings);

            if (DatabaseManager == null)
            {
                VDMError vdmError = VDMError.None;
                DatabaseManager = DatabaseManagerIF.CreateDatabaseManager(appID, DirectoryPath.ExpressionLibrary, ref vdmError);
                if (DatabaseManager == null)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_DatabaseManagerInitialization_Error, ModuleResult.DatabaseError);
                }
            }

            if (MediaManager == null)
            {
                VMMError vmmError = VMMError.None;
                MediaManager = MediaManagerIF.CreateMediaManager(appID,
                    ResourceType.Media.SystemPrimaryPath(), ResourceType.Media.UserPrimaryPath(),
                    ResourceType.Media.SystemExtraPaths(), ResourceType.Media.UserExtraPaths(), ref vmmError);
                if (MediaManager == null)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_MediaManagerInitialization_Error, ModuleResult.MediaError);
                }
                // 起動時にシステムのメディアも読むかは環境設定に従う (読まなければユーザーのメディアだけ)
                _ = Media.MediaViewModel.ReadLoadAllClipFilesOnLaunching() ? MediaManager.ReadAllClipFiles() : MediaManager.ReadUserClipFiles();
            }

            // True only when the manager is created by this call, so the styles are read once and
            // not on every call.
            var isStyleManagerCreated = StyleManager == null;
            StyleManager ??= StyleManagerIF.CreateStyleManager(appID,
                ResourceType.StylePreset.SystemPrimaryPath(), ResourceType.StylePreset.UserPrimaryPath(),
                ResourceType.StylePreset.SystemExtraPaths(), ResourceType.StylePreset.UserExtraPaths(), out _);
            if (StyleManager == null)
            {
                return Fail(splash, VOCALOID.Properties.Resources.MsgBox_StyleManagerInitialization_Error, ModuleResult.StyleError);
            }
            if (isStyleManagerCreated)
            {
                StyleManager.ReadSystemStyles();
                StyleManager.ReadUserStyles();
            }

            if (LuaManager == null)
            {
                try
                {
                    LuaManager = new LuaManager();
                }
                catch (ApplicationException)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_LuaManagerInitialization_Error, ModuleResult.LuaManagerError);
                }
            }

            if (LuaControllerManager == null)
            {
                var luaControllerManager = new LuaControllerManager(LuaControllerIF.CreateController());
                // A zero pointer means the native controller was not created; the manager is not
                // stored, so the next call tries again.
                if (luaControllerManager.CppObjPtr == IntPtr.Zero)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_LuaControllerInitialization_Error, ModuleResult.LuaControllerError);
                }
                LuaControllerManager = luaControllerManager;
            }

            if (EffectEngine == null)
            {
                try
                {
                    EffectEngine = new WEffectEngine();
                }
                catch (ApplicationException)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_AudioEngineInitialization_Error, ModuleResult.EffectEngineError);
                }
            }

            if (DSEManager == null)
            {
                var dseManager = new DSEManager();
                // The manager is stored only after Initialize succeeds, which is what the service
                // setup below depends on.
                if (dseManager.Initialize() != DSEResult.Successful)
                {
                    return Fail(splash, VOCALOID.Properties.Resources.MsgBox_DSEManagerInitialization_Error, ModuleResult.DSEError);
                }
                DSEManager = dseManager;
            }

            // サービスの接続先 (services.json) は DSEManager が読めた後に設定する (読めないときは上でエラーを表示して終わる)
            VSGMain.Initialize();

            return ModuleResult.Success;
        }

        /// <summary>
        /// ショートカットキープリセットを読み込みます。プリセットは結び付けられたコマンドの名前で読むので、
        /// メインウィンドウがコマンドを結び付けた後に呼びます。
        /// </summary>
        internal static void LoadShortcutManagers()
        {
            // A failed directory read yields an empty list, and ??= keeps that list, so the read
            // is not retried.
            SystemShortcutManagers ??= LoadSystemShortcutManagers();
            // Falls back to the default preset when the user's preset cannot be loaded; if both
            // fail it stays null and the next call tries again.
            CurrentShortcutManager ??= ShortcutManager.Load(UserSettings.Instance.ShortcutKeysPresetID)
                ?? ShortcutManager.Load(FilePath.DefaultShortcutKeysPresetName);
        }

        /// <summary>
        /// 初期化の失敗を表示し、その理由を返します。
        /// </summary>
        private static ModuleResult Fail(Window owner, string message, ModuleResult result)
        {
            MessageBoxDeliverer.GeneralError(owner, message);
            return result;
        }

        /// <summary>
        /// システムのショートカットキープリセット (インストール先の .vkeys) を読み込みます。
        /// </summary>
        private static List<ShortcutManager> LoadSystemShortcutManagers()
        {
            // Only files that parse and whose preset ID is one of the SystemShortcutKeysPreset
            // values are kept; other .vkeys files are skipped.
            var presetIDs = Enum.GetValues<SystemShortcutKeysPreset>().Select(preset => preset.Id()).ToHashSet();
            var managers = new List<ShortcutManager>();
            string[] files;
            try
            {
                files = Directory.GetFiles(ResourceType.ShortcutKeys.SystemPrimaryPath(), "*.vkeys");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return managers;
            }
            foreach (var file in files)
            {
                var manager = new ShortcutManager();
                if (manager.DeserializePresetFile(file) && presetIDs.Contains(manager.PresetID))
                {
                    managers.Add(manager);
                }
            }
            return managers;
        }

        /// <summary>
        /// プラグインの終了で、エンジンとモジュールを閉じ、設定を保存します。
        /// </summary>
        public void TerminateVST()
        {
            // Services end before the modules they may use are disposed, and the settings are
            // saved last.
            EndServices();
            Terminate();
            UserSettings.Instance.Save();
        }

        /// <summary>
        /// ドキュメントとモジュールを閉じ、エンジンを止めます。
        /// </summary>
        private void Terminate()
        {
            // The document's sequence is closed before the engines and the sequence manager are
            // disposed further down.
            Document?.CloseSequence();
            Document = null;
            AudioPlayer?.Dispose();
            AudioPlayer = null;
            EffectEngine?.Dispose();
            EffectEngine = null;
            // Every failure path in InitEngine clears engineWindow, so the engine is terminated
            // only when InitEngine got past those paths.
            if (engineWindow != null)
            {
                VEAudioEngine.Terminate();
                CloseEngineWindow();
            }
            LuaControllerManager?.Dispose();
            LuaControllerManager = null;
            StyleManager?.Dispose();
            StyleManager = null;
            MediaManager?.Dispose();
            MediaManager = null;
            DatabaseManager?.Dispose();
            DatabaseManager = null;
            SequenceManager?.Dispose();
            SequenceManager = null;
            // Cleared so a later start renders its content again.
            ContentRenderDone = false;
        }

        /// <summary>
        /// 単体起動。ロックを取り、エンジンを起動し、スプラッシュを出してモジュールを用意し、
        /// コマンドラインのファイル (無ければホーム画面で選んだもの、それも無ければ白紙) でメインウィンドウを開きます。
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The first argument naming an existing file; other arguments are ignored. Empty when
            // none exists.
            var path = e.Args.FirstOrDefault(File.Exists) ?? string.Empty;

            // The lock is held by an instance that is already running.
            if (!TryLock())
            {
                // 動いている方にファイルを渡して終わる
                if (!string.IsNullOrEmpty(path))
                {
                    NamedPipeController.RegisterPipeClient(PipeName, path);
                    // Exiting right away could cut off the hand-over, so the exit waits
                    // PipeHandOverWait (3 s).
                    var timer = new DispatcherTimer { Interval = PipeHandOverWait };
                    timer.Tick += (s, args) =>
                    {
                        timer.Stop();
                        Shutdown();
                    };
                    timer.Start();
                }
                else
                {
                    MessageBoxDeliverer.GeneralError(null, VOCALOID.Properties.Resources.MsgBox_DoubleStart_Error);
                    Shutdown();
                }
                return;
            }

            if (InitEngine(VEConnectMode.StandAlone, null) != 0)
            {
                MessageBoxDeliverer.GeneralError(null, VOCALOID.Properties.Resources.MsgBox_AudioEngineInitialization_Error);
                // Shutdown runs OnExit, which frees the engine and releases the lock taken above.
                Shutdown();
                return;
            }

            var splashWindow = new SplashWindow();
            splashWindow.Show();
            var result = InitializeModule(splashWindow);
            // The splash is closed only after InitializeModule, because Fail shows its error with
            // the splash as owner.
            splashWindow.Close();
            if (result != ModuleResult.Success)
            {
                Shutdown();
                return;
            }

            // The server starts only after every module is ready.
            NamedPipeController.RegisterPipeServer(PipeName);

            if (string.IsNullOrEmpty(path) && VSGMain.ReadShowHomeOnLaunching())
            {
                var homeWindow = new HomeWindow();
                // WPF は最初に作られたウィンドウを MainWindow にする。ホーム画面はそれではない (二重起動で渡されたファイルはホーム画面が受け取る)
                if (MainWindow == homeWindow)
                {
                    MainWindow = null;
                }
                homeWindow.ShowDialog();
                // Empty when nothing was chosen; AssignPath then gets an empty path and a blank
                // document is opened.
                path = homeWindow.DocumentPath;
            }

            Document = new Document();
            Document.AssignPath(path);

            // Set explicitly, since the home window's automatic assignment was undone above.
            MainWindow = new MainWindow();
            MainWindow.Show();

            StartServices(MainWindow);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A plug-in shuts down through TerminateVST instead. A second instance that failed
            // TryLock holds no lock and started nothing, so it only saves settings.
            if (PluginController == null && IsLocked)
            {
                EndServices();
                Terminate();
                Unlock();
            }
            UserSettings.Instance.Save();
            base.OnExit(e);
        }
    }
}
