/*
 * Tells the owner of a progress window that the user cancelled it.
 */
#nullable enable

using System.Windows;

namespace Ralleria.VOCALOID.VSGKit
{
    public interface IVSGProgressWindowDelegate
    {
        // ユーザーによるキャンセルが行われた時の通知
        void CanceledByUser(VSGProgressWindow window);
    }
}
