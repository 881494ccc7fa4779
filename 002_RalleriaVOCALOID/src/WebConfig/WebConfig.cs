using System;

namespace Ralleria.VOCALOID.WebConfig
{
    /// <summary>
    /// User-Agent 構成値
    /// </summary>
    public static class UserAgent
    {
        /// <summary>
        /// アプリケーション名
        /// </summary>
        public static string AppName => "vocaloid editor";

        /// <summary>
        /// サブアプリケーション名(単体起動時)
        /// </summary>
        public static string SubAppNameStandalone => "(stand-alone)";

        /// <summary>
        /// 不明のサブアプリケーション(取得不能)
        /// </summary>
        public static string SubAppNameUnknown => "Unknown Host";
    }

    /// <summary>
    /// アプリバージョン
    /// </summary>
    public static class AppVersion
    {
        /// <summary>
        /// アプリケーション名
        /// </summary>
        public static string AppName => "v6ew";
    }

    /// <summary>
    /// お知らせ関連の定数。
    /// </summary>
    public static class NewsConst
    {
        /// <summary>
        /// VOCALOID editor の製品ID。
        /// </summary>
        public static string DRP => "000060";
    }

    /// <summary>
    /// Google Analytics に関する定数値
    /// </summary>
    public static class GoogleAnalytics
    {
        /// <summary>
        /// hostname 値
        /// </summary>
        public static string HostName => "editor-app.example";

        /// <summary>
        /// 送信エンドポイント
        /// </summary>
        public static Uri EndPointUrl => new Uri("https://www.google-analytics.com/mp/collect");

        /// <summary>
        /// 送信可能最大イベント数
        /// </summary>
        public static int MaxEvents => 25;

        /// <summary>
        /// 送信処理の標準タイムアウト時間[単位：秒]
        /// </summary>
        public static TimeSpan DefaultTimeout => TimeSpan.FromSeconds(10);
    }
}
