#nullable enable

using System.Windows;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// アプリのバージョンチェックと通知
    /// </summary>
    public delegate bool AppVersionCheckOnLaunchingFromPreference();
    /// <summary>
    /// アップデート必要との通知ON/OFFを保存
    /// </summary>
    public delegate void WriteAppVersionCheckOnLaunchingToPreference(bool value);
    /// <summary>
    /// This is the result of the app version check. Skip and CancelByUser are outcomes that are
    /// neither up to date nor failed.
    /// </summary>
    public enum VSGAppVersionStatusType
    {
        // アップデートする必要はない
        Uptodate,
        // アップデートする必要がある
        Old,
        // バージョンチェックをスキップした
        Skip,
        // バージョンチェックでエラー
        Error,
        // ユーザがキャンセル
        CancelByUser
    }

    /// <summary>
    /// ボイスバンクのバージョンチェックと通知
    /// </summary>
    public delegate bool VoiceBankVersionCheckOnLaunchingFromPreference();
    /// <summary>
    /// Unlike the app status, this has no Skip or CancelByUser outcome.
    /// </summary>
    public enum VSGVoiceBankVersionStatusType
    {
        // アップデートする必要はない
        Uptodate,
        // アップデートする必要がある
        Old,
        // ボイスバンクのバージョンチェックでエラー
        Error
    }

    /// <summary>
    /// コンテンツのインストール
    /// </summary>
    public enum VSGContentsStatus
    {
        // インストールした
        Success,
        // インストールに失敗した
        Error,
        // ユーザがキャンセル
        CancelByUser
    }
    /// <summary>
    /// The window does not close itself on cancel. WaitWindowDidCancelByUser has to close it, or it
    /// stays open.
    /// </summary>
    public interface IVSGWaitWindowDelegate
    {
        // ウィンドウのレンダリングが完了し表示された後に呼ばれます
        void WaitWindowContentRendered(VSGWaitWindow window);
        // ウィンドウのキャンセルボタンが押された後に呼ばれます
        // コールバック処理内で VSGWaitWindow を閉じる必要があります
        void WaitWindowDidCancelByUser(VSGWaitWindow window);
    }


}
