using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ビジュアルツリー探索の拡張メソッド
    /// </summary>
    public static class VisualTreeExtension
    {
        /// <summary>
        /// 子要素のうち指定の型のものを列挙する。recursive が true なら孫以下もたどる（深さ優先）。
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent, bool recursive) where T : DependencyObject
        {
            // A null parent yields nothing instead of throwing. Because this is an iterator, the
            // check runs only when enumeration starts.
            if (parent == null)
            {
                yield break;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                // A matching child is yielded before its own descendants and is still searched.
                if (recursive)
                {
                    foreach (T descendant in child.FindChildren<T>(true))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
