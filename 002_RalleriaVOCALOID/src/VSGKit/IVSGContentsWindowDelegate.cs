/*
 * Lets a contents window pass the chosen product details to its owner, which runs the asynchronous
 * install. The window also tells the owner when the user cancels, so the owner can stop that work.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    public interface IVSGContentsWindowDelegate
    {
        // インストール処理（非同期）は呼び出し側が行います
        System.Threading.Tasks.Task ContentsWindowInstall(VSGContentsWindow window, List<VCSContentDetail> products);
        // インストールをキャンセルするときの通知（非同期処理の中断などを行って下さい）
        void ContentsWindowCancelInstall(VSGContentsWindow window);
    }

}
