/*
 * Keeps every candidate element in VirtualChildren and puts into the canvas's real Children only
 * those inside a given view range, so the panel lays out and draws just the visible part. Callers
 * register elements with AddElement, which shows nothing yet, and then call one of the update
 * methods with the current viewport to sync Children. RemoveElement and ClearElement change both
 * lists together, so an element removed through them does not stay on screen. The binary update
 * needs VirtualChildren sorted by Canvas.Left ascending; the linear ones work in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// UI要素用のエレメント。
    /// </summary>
    public class UIControl : Control {
        /// <summary>
        /// 1tickあたりの幅ゲッタ、セッタ。
        /// </summary>
        public double WidthPerTick {
            get;
            set;
        }

        /// <summary>
        /// 表示視点の高さゲッタ、セッタ。
        /// </summary>
        public double ViewHeight {
            get;
            set;
        }
    }
    
    /// <summary>
    /// 高速Canvas
    /// </summary>
    public class FastCanvas : Canvas {
        /// <summary>
        /// 仮想子要素ゲッタ
        /// </summary>
        public List<UIControl> VirtualChildren { get; } = new List<UIControl>();

        /// <summary>
        /// 描画用の子要素（仮想子要素）をクリアします。
        /// </summary>
        public void ClearElement() {
            this.VirtualChildren.Clear();
            this.Children.Clear();
        }

        /// <summary>
        /// 仮想子要素として指定したコントロールを追加します。表示は行われません。
        /// </summary>
        /// <param name="ctrl">追加するコントロール</param>
        public void AddElement(UIControl ctrl) {
            // Only the virtual list grows; the element appears after the next viewport update that
            // covers it.
            this.VirtualChildren.Add(ctrl);
        }

        /// <summary>
        /// 描画用の子要素（仮想子要素）から、指定したコントロールを削除します。
        /// 削除するコントロールが表示されている場合、削除が行われます。
        /// </summary>
        /// <param name="ctrl">削除するコントロール</param>
        public void RemoveElement(UIControl ctrl) {
            this.VirtualChildren.Remove(ctrl);
            this.Children.Remove(ctrl);
        }

        /// <summary>
        /// 指定した表示範囲内にある子要素を表示し、
        /// 指定した表示範囲内外の子要素を非表示にします（線形検索）。
        /// </summary>
        /// <param name="rect">表示範囲</param>
        public void UpdateViewportLinear(Rect rect) {
            // The rectangle comes from Canvas.Left, Canvas.Top, Width and Height, not from layout
            // size, so each element needs those values set explicitly.
            foreach (FrameworkElement element in this.VirtualChildren) {
                Rect elementRect
                    = new Rect(
                        Canvas.GetLeft(element), Canvas.GetTop(element),
                        element.Width, element.Height);

                if (rect.IntersectsWith(elementRect)) {
                    // The Contains checks keep each element in Children at most once; adding an
                    // element that already has this panel as its parent would throw.
                    if (!this.Children.Contains(element)) {
                        // 表示する必要がある要素で、
                        // 表示されていない場合は表示する。
                        this.Children.Add(element);
                    }
                }
                else {
                    if (this.Children.Contains(element)) {
                        // 表示する必要がない要素で、
                        // 表示されている場合は非表示にする。
                        this.Children.Remove(element);
                    }
                }
            }
        }

        /// <summary>
        /// 左右の指定した範囲内にある子要素を表示し、
        /// 指定した範囲内外の子要素を非表示にします（線形検索）。
        /// </summary>
        /// <param name="left">左端のX座標</param>
        /// <param name="right">右端のX座標</param>
        public void UpdateViewportLinear(double left, double right) {
            foreach (FrameworkElement element in this.VirtualChildren) {
                double xLeft = Canvas.GetLeft(element);
                // This overload uses the Canvas.Right attached value as the right edge, not Left
                // plus Width, so it needs Canvas.Right set. An element is hidden only when it lies
                // wholly outside, and touching counts as inside: with left 100 and right 200, an
                // element spanning 200 to 250 is shown.
                double xRight = Canvas.GetRight(element);
                if (xRight < left || right < xLeft) {
                    if (this.Children.Contains(element)) {
                        // 表示する必要がない要素で、
                        // 表示されている場合は非表示にする。
                        this.Children.Remove(element);
                    }
                }
                else {
                    if (!this.Children.Contains(element)) {
                        // 表示する必要がある要素で、
                        // 表示されていない場合は表示する。
                        this.Children.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// 指定した表示範囲内にある子要素を表示し、
        /// 指定した表示範囲内外の子要素を非表示にします（二分探索）。
        /// </summary>
        /// <param name="rect">表示範囲</param>
        public void UpdateViewportBinary(Rect rect) {
            // With nothing registered there is nothing to search, and the index math below needs
            // at least one element.
            if (this.VirtualChildren.Count == 0) {
                return;
            }
            //範囲外になったエレメントを削除
            List<FrameworkElement> remove = new List<FrameworkElement>();
            // Shown elements that miss the view are collected first and removed after this loop,
            // because changing Children while enumerating it would throw; the inner removal loop
            // breaks right after removing for the same reason.
            foreach (FrameworkElement el in this.Children) {
                Rect elRect = new Rect(Canvas.GetLeft(el), Canvas.GetTop(el), el.Width, el.Height);
                if (!rect.IntersectsWith(elRect)) {
                    remove.Add(el);
                }
            }
            foreach (FrameworkElement re in remove) {
                foreach (FrameworkElement child in this.Children) {
                    if (child.Equals(re)) {
                        this.Children.Remove(child);
                        break;
                    }
                }
            }

            //範囲に属するエレメントのインデックスを取得
            int rectInsideIndex = -1;
            // If the first element already starts at or right of the view's left edge, the scan
            // starts at 0. If the last element starts at or left of that edge, the scan starts at
            // the last element.
            double leftX = Canvas.GetLeft(this.VirtualChildren[0]);
            if (rect.Left <= leftX) {
                rectInsideIndex = 0;
            }
            if (rectInsideIndex == -1) {
                double rightX = Canvas.GetLeft(this.VirtualChildren[this.VirtualChildren.Count - 1]);
                if (rightX <= rect.Left) {
                    rectInsideIndex = this.VirtualChildren.Count - 1;
                }
            }
            int left = 0;
            int right = this.VirtualChildren.Count - 1;
            int mid = 0;
            if (rectInsideIndex == -1) { 
                while (true) {
                    // Searches for the element starting just left of rect.Left, so an element that
                    // begins before the view but reaches into it is still shown. Example with
                    // lefts 0, 100, 200, 300, 400 and rect.Left 250: mid 2 (left 200) is smaller,
                    // so left becomes 3; mid 3 (left 300) is larger with left == mid, so the start
                    // is 2.
                    mid = left + (right - left) / 2;
                    double curX = Canvas.GetLeft(this.VirtualChildren[mid]);
                    if (curX < rect.Left) {
                        //中間以下なら左半分
                        if (left == right  ||  left == mid  || mid == right) {
                            rectInsideIndex = mid;
                            break;
                        }
                        else {
                            left = mid + 1;
                        }
                    }
                    else if (rect.Left < curX) {
                        //中間以上なら右半分
                        if (left == right || left == mid || mid == right) {
                            if (mid != 0) {
                                rectInsideIndex = mid - 1;
                                break;
                            }
                            else {
                                rectInsideIndex = mid;
                                break;
                            }
                        }
                        else {
                            right = mid - 1;
                        }
                    }
                    else {
                        // An exact match also steps back one element: with rect.Left 200 in the
                        // example above, the start is index 1, the element at 100.
                        if (mid != 0) {
                            rectInsideIndex = mid - 1;
                        }
                        else {
                            rectInsideIndex = mid;
                        }
                        break;
                    }
                }
            }
            if (rectInsideIndex == -1 || this.VirtualChildren.Count - 1 < rectInsideIndex) {
                return;
            }
            //探索開始地点から範囲に属さなくなるまで表示していく
            bool isFirst = true;
            // From the start, elements are added by X alone, without a vertical check. The first
            // element whose Left passes rect.Right is still added, and the loop stops at the
            // second. Example with rect.Right 300 and lefts 250, 320, 400: 250 and 320 are added,
            // and 400 ends the loop.
            for (int i = rectInsideIndex; i < this.VirtualChildren.Count; i++) {
                double x = Canvas.GetLeft(this.VirtualChildren[i]);
                if (i != rectInsideIndex && rect.Right < x && false == isFirst) {
                    break;
                }
                if (rect.Right < x) {
                    isFirst = false;
                }
                if (false == this.Children.Contains(this.VirtualChildren[i])) {
                    this.Children.Add(this.VirtualChildren[i]);
                }
            }
        }
    }
}
