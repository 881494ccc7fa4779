/*
 * Gathers application, OS, memory, display, locale, host and add-on information, mostly as static
 * properties. AppVersion, PhysicalMemory, SystemUICulture and SystemRegion are computed once when
 * the type is initialized; the others are read again on each access. A lazily created single
 * instance holds the start time, and Initialize has to run at startup for Uptime to count from
 * launch.
 */
using System;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// システムの状態
    /// </summary>
    public class SystemStatus
    {
        /// <summary>
        /// Add-on mode derived from the audio player's connection mode, with ItemName giving each
        /// member's display text.
        /// </summary>
        public enum AddOn
        {
            [EnumExtension.ItemName("None")]
            None,

            [EnumExtension.ItemName("ReWire")]
            Rewire,

            [EnumExtension.ItemName("ARA")]
            Ara
        }

        #region フィールド

        //起動時間保存用の変数
        private DateTime startTime;

        #endregion フィールド

        #region 静的プロパティ

        /// <summary>
        /// Takes three version components, such as 1.2.3, and is empty when the assembly has no
        /// version.
        /// </summary>
        public static readonly string AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? string.Empty;

        public static string SystemVersion => Environment.OSVersion.Version.ToString();

        public static string SystemVersionClassical => Environment.OSVersion.VersionString;

        public static string Copyright
        {
            get
            {
                try
                {
                    var customAttributes = Assembly.GetExecutingAssembly()
                        .GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    return ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static int ProcessorCount => Environment.ProcessorCount;

        /// <summary>
        /// 物理メモリをバイト単位で返す
        /// </summary>
        private static ulong GetPhysicalMemory()
        {
            // Queries the WMI class Win32_OperatingSystem and uses only its first instance.
            using (ManagementClass mc = new ManagementClass("Win32_OperatingSystem"))
            {
                using (ManagementObjectCollection mos = mc.GetInstances())
                {
                    foreach (ManagementBaseObject mo in mos)
                    {
                        using (mo)
                        {
                            // TotalVisibleMemorySize is reported in kilobytes, hence the
                            // multiplication by 1024. A failed read or cast returns 0 instead of
                            // throwing.
                            try
                            {
                                // RAMの搭載量をバイト単位で取得
                                return (ulong)mo["TotalVisibleMemorySize"] * 1024;
                            }
                            catch
                            {
                                return 0;
                            }
                        }
                    }
                    // An empty instance collection also gives 0.
                    return 0;
                }
            }
        }

        public static readonly ulong PhysicalMemory = GetPhysicalMemory();

        /// <summary>
        /// メインディスプレイの解像度をPixelを単位として返す
        /// </summary>
        public static Point MainScreenResolution
        {
            get
            {
                // Returns (0,0) while there is no main window or it has no composition target.
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow == null)
                {
                    return new Point();
                }
                var source = PresentationSource.FromVisual(mainWindow);
                var target = source?.CompositionTarget;
                if (target == null)
                {
                    return new Point();
                }
                // TransformToDevice scales device-independent units to pixels. For example, a
                // screen 1280 units wide at 150% scaling has an M11 of 1.5, which gives 1920
                // pixels.
                Matrix m = target.TransformToDevice;

                // 解像度をPixel単位で得るには解像度にDPIを掛け算する
                return new Point(SystemParameters.PrimaryScreenWidth * m.M11, SystemParameters.PrimaryScreenHeight * m.M22);
            }
        }

        public static string MainScreenResolutionDescription
        {
            get
            {
                var p = MainScreenResolution;
                // Truncates to whole pixels, for example "1920x1080".
                return $"{(int)p.X}x{(int)p.Y}";
            }
        }

        private static CultureInfo CloneSystemUICulture()
        {
            try
            {
                // A copy is kept, so later changes to the thread's UI culture do not alter
                // SystemUICulture. An ArgumentException gives null, which makes SystemLanguageCode
                // empty.
                return CultureInfo.CurrentUICulture.Clone() as CultureInfo;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static readonly CultureInfo SystemUICulture = CloneSystemUICulture();

        public static string SystemLanguageCode => SystemUICulture?.TwoLetterISOLanguageName ?? string.Empty;

        private static RegionInfo CloneSystemRegion()
        {
            try
            {
                // Builds a new RegionInfo from the current region's two-letter code. On failure
                // SystemRegion is null and SystemCountryCode is empty.
                return new RegionInfo(RegionInfo.CurrentRegion.TwoLetterISORegionName);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static readonly RegionInfo SystemRegion = CloneSystemRegion();

        public static string SystemCountryCode => SystemRegion?.TwoLetterISORegionName ?? string.Empty;
        /// <summary>
        /// Falls back to the unknown sub-app name when there is no plugin controller or it has no
        /// host name.
        /// </summary>
        public static string HostName => App.PluginController?.VSTHostName ?? WebConfig.UserAgent.SubAppNameUnknown;

        public static AddOn AddOnApp
        {
            get
            {
                var audioPlayer = App.AudioPlayer;
                if (audioPlayer == null)
                {
                    return AddOn.None;
                }
                // Both ReWire modes map to Rewire and VSTWithARA maps to Ara. Every other mode, or
                // a missing audio player, gives None.
                switch (audioPlayer.ConnectMode)
                {
                    case VAE.VEConnectMode.ReWireSlave:
                    case VAE.VEConnectMode.VSTWithReWire:
                        return AddOn.Rewire;

                    case VAE.VEConnectMode.VSTWithARA:
                        return AddOn.Ara;

                    default:
                        return AddOn.None;
                }
            }
        }

        #endregion 静的プロパティ

        #region 公開プロパティ

        /// <summary>
        /// アプリケーションの起動してからの経過時間
        /// </summary>
        public double Uptime => (DateTime.Now - startTime).TotalMilliseconds;

        #endregion 公開プロパティ

        #region Singleton

        /// <summary>
        /// 唯一のインスタンスを返す
        /// </summary>
        public static SystemStatus Instance
        {
            get
            {
                // Created on first access without locking.
                if (instance == null)
                {
                    instance = new SystemStatus();
                }
                return instance;
            }
        }

        private static SystemStatus instance;

        private SystemStatus()
        {
        }

        #endregion Singleton

        /// <summary>
        /// 状態の初期化、起動時に呼ぶ
        /// </summary>
        public void Initialize()
        {
            // Until this runs, startTime holds the default DateTime, so Uptime counts from that
            // value rather than from launch.
            startTime = DateTime.Now;
        }
    }
}
