using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ボタンの操作を IObservable で受け取るための拡張です。
    /// </summary>
    public static class ButtonBaseExtentions
    {
        /// <summary>
        /// ボタンを指定時間押し続けたときに一度通知します。時間内に離すか、ボタンの外へ出ると通知しません。
        /// </summary>
        public static IObservable<Unit> LongPressAsObservable(this ButtonBase button, TimeSpan duration)
        {
            // Preview events are used because ButtonBase marks mouse-down as handled itself.
            var down = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => button.PreviewMouseLeftButtonDown += h, h => button.PreviewMouseLeftButtonDown -= h);
            var up = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => button.PreviewMouseLeftButtonUp += h, h => button.PreviewMouseLeftButtonUp -= h);
            var leave = Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => button.MouseLeave += h, h => button.MouseLeave -= h);
            // Each press starts its own timer. The timer ends early on button-up or mouse leave,
            // and a press held past duration emits exactly once.
            return down
                .SelectMany(_ => Observable.Timer(duration).TakeUntil(up).TakeUntil(leave))
                .Select(_ => Unit.Default);
        }
    }
}
