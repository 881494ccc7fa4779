/*
 * Provides inline editing of a track name. Gaining focus selects all the text. Losing keyboard
 * focus writes Text into Track.Name inside a Transaction and disables ParentElement to end the
 * edit. Enter and Escape both work by moving focus away, and Escape first restores the old name so
 * that the commit writes nothing new. Tab and Shift+Tab, caught in PreviewKeyDown, start editing
 * the next or previous track's name and wrap around at the ends. hideWhenLostFocus suppresses one
 * commit while a context menu takes focus.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TrackNameTextBox : EnableIMETextBox
    {
        public WIVSMTrack? Track { get; set; }

        /// <summary>
        /// Set by TrackNameEditControl to itself; it is disabled when an edit is committed.
        /// </summary>
        public UIElement? ParentElement { get; set; }

        private static MainWindow? MainWindow
        {
            get { return Application.Current?.MainWindow as MainWindow;  }
        }

        /// <summary>
        /// The sequence comes from this view model, so without a TrackEditorViewModel DataContext
        /// no name is ever committed.
        /// </summary>
        private TrackEditorViewModel? TrackEditorVM
        {
            get { return DataContext as TrackEditorViewModel; }
        }

        /// <summary>
        /// Cleared while a context menu is open, so the focus loss caused by the menu neither
        /// commits nor hides the editor.
        /// </summary>
        private bool hideWhenLostFocus = true;

        #region Constructor

        public TrackNameTextBox()
        {
            GotFocus += OnGotFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            KeyDown += OnKeyDown;
            PreviewKeyDown += OnPreviewKeyDown;

            MaxLength = Design.Sequence.maxTrackNameLength;

            ContextMenuOpening += OnContextMenuOpening;
            ContextMenuClosing += OnContextMenuClosing;
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            hideWhenLostFocus = false;
        }

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// GotFocus
        /// </summary>
        private void OnGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // なぜかフォーカスが TextBox に対して当たっていない RoutedEvent の
            // 通知が来ることがあるので、ディスパッチャを使って場所などを同期させてみます
            Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                ((TextBox)sender).SelectAll();
            });
        }

        /// <summary>
        /// Focusが失われた時
        /// </summary>
        /// <remarks>トラック名編集コントロールを非表示にします</remarks>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // On these early returns nothing is committed, the parent stays enabled and the flag
            // is left unchanged.
            if (Track is null)
            {
                return;
            }
            var sequence = TrackEditorVM?.VSMSequence;
            if (sequence is null)
            {
                return;
            }

            if (hideWhenLostFocus)
            {
                // The name is assigned only when it differs, so an unchanged name, including the
                // one restored by Escape, writes nothing to the track.
                using (new Transaction(sequence))
                {
                    if (Track.Name != Text)
                    {
                        Track.Name = Text;
                    }
                }

                // キーボードフォーカスがトラック編集コントロールから離れたらフォーカスを失わせるために
                // IsEnabled を false にしてしまいます。操作は OnTrackNameEditControlIsEnabledChanged 側で受ける。
                if (ParentElement is not null)
                {
                    ParentElement.IsEnabled = false;
                }
            }
            else
            {
                // This consumes the one skipped commit, so the next focus loss commits normally.
                hideWhenLostFocus = true;
            }
        }

        /// <summary>
        /// KeyDown
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus raises LostKeyboardFocus, which performs the commit.
            if (e.Key == Key.Enter)
            {
                // Enter でフォーカス移動
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }
            if (e.Key == Key.Escape)
            {
                // 編集を取り消そうとするとコントロールのフォーカスを抜けるので
                // ↑で更新されることになるが、後で確定しないようにテキストを戻しておく。
                var t = Track;
                if (t is not null)
                {
                    // Restoring Text before focus leaves makes the commit in OnLostKeyboardFocus
                    // see no change.
                    Text = t.Name;
                }
                else
                {
                    Text = string.Empty;
                }

                if (TrackEditorVM is not null && TrackEditorVM.TrackView is not null)
                {
                    // Focusがとれない場合は、入力した文字列をトラック名として反映させてしまう
                    // 仕方ないのでTrackViewにフォーカスをあてる
                    TrackEditorVM.TrackView.Focus();
                }
            }
        }

        /// <summary>
        /// PreviewKeyDown
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Runs in the preview phase so Tab can be intercepted before the text box or the focus
            // navigation handles it.
            var mainWindow = MainWindow;
            var trackEditor = TrackEditorVM;
            if (mainWindow?.xTrackEditorDiv?.xHeaderView is not HeaderView headerView)
            {
                return;
            }
            if (trackEditor?.VSMSequence is not WIVSMSequence sequence)
            {
                return;
            }
            if (Track is not WIVSMTrack track)
            {
                return;
            }

            if (e.Key == Key.Tab)
            {
                // A null index means the track is not in the sequence, and the key is left
                // unhandled.
                var idx = sequence.IndexOf(track);
                if (!idx.HasValue)
                {
                    return;
                }
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    ulong num;
                    // Example with three tracks: index 2 wraps to 0, and index 1 moves to 2.
                    if (idx == sequence.NumTrack - 1)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = idx.Value + 1;
                    }

                    var t2 = sequence.GetTrack(num);
                    var tnetc2 = headerView.GetHeaderControl(t2);
                    // Even if no header control is found, the key is marked handled, so Tab never
                    // moves focus out of the text box here. Other modifier combinations fall
                    // through unhandled.
                    tnetc2?.EditTrackName();
                    e.Handled = true;
                }
                else if(Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // 反時計回りは繰り上げる
                    ulong num;
                    // Example with three tracks: index 0 wraps to 2.
                    if (idx == 0)
                    {
                        num = sequence.NumTrack - 1;
                    }
                    else
                    {
                        num = idx.Value - 1;
                    }

                    var t2 = sequence.GetTrack(num);
                    var tnetc2 = headerView.GetHeaderControl(t2);
                    tnetc2?.EditTrackName();
                    e.Handled = true;
                }
            }
        }

        #endregion
    }
}
