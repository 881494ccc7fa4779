using System.Threading;
using System.Windows;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VLC;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using static Ralleria.VOCALOID.EnumExtension;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// アプリケーション。単体起動 (OnStartup) と、ホストが VSTPluginController を通して動かす
    /// プラグイン起動の両方がこのクラスを通ります。
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 同時に 1 つしか動かさないための、プロセスをまたぐロックの名前
        /// </summary>
        private const string LockName = "Ralleria.VOCALOID.App";

        /// <summary>
        /// 表示言語。ItemName はカルチャ名です。
        /// </summary>
        public enum CultureKindEnum
        {
            [ItemName("ja-JP")] Japanese,
            [ItemName("en-US")] USEnglish,
            [ItemName("")] Other,
        }

        /// <summary>
        /// InitializeModule の結果。プラグイン起動ではこの値がホストに返ります。
        /// </summary>
        public enum ModuleResult
        {
            Success = 0,
            SequenceManagerError = -20001,
            DatabaseError = -20002,
            MediaError = -20003,
            StyleError = -20004,
            LuaManagerError = -20005,
            LuaControllerError = -20006,
            EffectEngineError = -20007,
            DSEError = -20008,
        }

        private Mutex appLock;

        public App()
        {
            Shared = this;
        }

        /// <summary>
        /// 動いているアプリケーション
        /// </summary>
        public static App Shared { get; private set; }

        /// <summary>
        /// 歌声ライブラリのデータベース
        /// </summary>
        public static DatabaseManager DatabaseManager { get; private set; }

        /// <summary>
        /// メディア (クリップ) の管理
        /// </summary>
        public static MediaManager MediaManager { get; private set; }

        /// <summary>
        /// スタイルプリセットの管理
        /// </summary>
        public static StyleManager StyleManager { get; private set; }

        /// <summary>
        /// Lua スクリプトの実行環境
        /// </summary>
        public static LuaControllerManager LuaControllerManager { get; private set; }

        /// <summary>
        /// インストールされているエディションの制限。歌声合成エンジンが答えるもので、それ以外は設定しません。
        /// </summary>
        public static YVS Yvs { get; private set; }

        /// <summary>
        /// メインウィンドウの内容が描画され終わったか
        /// </summary>
        public static bool ContentRenderDone { get; set; }

        /// <summary>
        /// スクリーン座標 (デバイスピクセル) の差を DIP に直す倍率 (1 / メインウィンドウの DPI 倍率、96 DPI で 1)
        /// </summary>
        public static Point DpiScaleFactor { get; set; } = new Point(1.0, 1.0);

        /// <summary>
        /// このプロセスがロックを持っているか
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// ロックを取ります。他のプロセスが持っていれば false です。
        /// </summary>
        public bool TryLock()
        {
            if (IsLocked)
            {
                return true;
            }
            appLock ??= new Mutex(false, LockName);
            try
            {
                IsLocked = appLock.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // 持ち主が終了せずに消えたロックは引き継ぐ
                IsLocked = true;
            }
            return IsLocked;
        }

        /// <summary>
        /// ロックを放します。
        /// </summary>
        public void Unlock()
        {
            if (!IsLocked)
            {
                return;
            }
            appLock.ReleaseMutex();
            IsLocked = false;
        }
    }
}
