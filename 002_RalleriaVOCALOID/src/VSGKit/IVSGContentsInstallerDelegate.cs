/*
 * Declares the callbacks that a content installer depends on. The installer reports progress for
 * each file and then reports completion with the installed items. It pulls a detail key for each
 * file and the install-path map from the delegate.
 */
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSGKit
{
    public interface IVSGContentsInstallerDelegate
    {
        // ファイルのインストール進捗通知（内部用）
        void ContentsInstallProgressNotification(VSGContentsInstaller installer, float progress);
        // インストールの全完了通知（内部用）
        void ContentsInstallDidComplete(VSGContentsInstaller installer, List<VSGInstallItem> items);
        // ファイル用の詳細情報を取得（インストールに必要なファイルの情報）
        VCSLib.VCSContentDetailKey ContentsInstallGetDetailKey(string drp);
        // ファイルのインストール先パスの通知（インストールに必要なファイルのパス情報）
        Dictionary<string, string> ContentsInstallGetInstallPathDictionary();
    }
}
