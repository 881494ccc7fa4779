/*
 * A list box that brings its selected item into view through the UI Automation scroll pattern.
 * ScrollToSelectedItem reads the vertical offset and viewport height of the first
 * VirtualizingStackPanel found, counting both in items. If the selection is already visible it
 * returns; otherwise it sets a vertical percent that puts the selection near the middle.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    public class VisibleControllableListBox : DisableDragSelectListBox
    {
        public void ScrollToSelectedItem()
        {
            // Forcing layout first makes the panel's offset and viewport reflect the current items
            // and selection.
            UpdateLayout();
            var itemsCount = Items.Count;
            var verticalOffset = 0;
            var viewportHeight = 0;
            var v = this.FindChildren<VirtualizingStackPanel>(true)?.FirstOrDefault();
            if (itemsCount > 0 && v is not null)
            {
                // Both values are clamped to 0..Items.Count. If no panel is found they stay 0, so
                // the in-view test below never passes and scrolling goes ahead.
                verticalOffset = Math.Clamp((int)v.VerticalOffset, 0, itemsCount);
                viewportHeight = Math.Clamp((int)v.ViewportHeight, 0, itemsCount);
            }
            if (UIElementAutomationPeer.CreatePeerForElement(this)?.GetPattern(PatternInterface.Scroll) is IScrollProvider
                {
                    VerticallyScrollable: true,
                } p
                && Items.Count > 0)
            {
                if (SelectedIndex != -1
                    && verticalOffset <= SelectedIndex
                    && SelectedIndex < verticalOffset + viewportHeight)
                {
                    return;
                }
                var percent = 0;
                // E.g. with 100 items, viewport 10 and selection 50, the denominator is 89 and (50
                // - 5) * 100 / 89 = 50 by integer division. Selection 3 gives a negative value
                // that is clamped to 0, and a zero denominator leaves 0.
                var denominator = Items.Count - viewportHeight - 1;
                if (denominator != 0)
                {
                    // 50%前後を境界としてSelectedIndexの位置(＝スクロール位置、(上限下限の丸めあり))を返す.
                    // 一旦 ValNum = SelectedIndex - viewportHeight / 2
                    // ValMax = Item.Count - viewportHeight - 1
                    // 出力値 ＝ ValNum * 100 / ValMax で求める.
                    // 100倍は パーセントにするため.
                    percent = Math.Clamp((SelectedIndex - viewportHeight / 2) * 100 / denominator, 0, 100);
                }
                try
                {
                    // Passing -1 as the horizontal percent leaves horizontal scrolling unchanged.
                    p.SetScrollPercent(-1, percent);
                }
                catch (InvalidOperationException) { } // 必要なAutomationリスナーが追加されていないときにスローされる
            }
        }
    }
}
