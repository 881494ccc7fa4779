/*
 * Inline text box for renaming a sequence part. It selects all text when focused, commits the
 * typed name as the part's new name on Enter, Tab or loss of keyboard focus, and discards it on
 * Escape. A commit runs SetName and then Hide, and because Hide clears Part, the name must be
 * written first. A flag stops a focus loss from committing while the box's context menu is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// RenamePartTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class RenamePartTextBox : EnableIMETextBox
    {
		/// <summary>
		/// 最大サイズ保持用
		/// </summary>
		public double ViewActualHeight { get; set; }
		/// <summary>
		/// パート段階で設定した名前を持つオブジェクト
		/// </summary>
		public WIVSMPart Part { get; set; }

		/// <summary>
		/// LostFocus時にHideを呼べないようにするメンバ
		/// </summary>
		private bool hideWhenLostFocus = true;

		public RenamePartTextBox()
        {
			// Limits typed input to the sequence's part-name length.
			MaxLength = Design.Sequence.maxPartNameLength;

			// SelectAll is queued on the dispatcher, so it runs after the current focus handling
			// has finished rather than inside it.
			GotFocus += (sender, e) =>
				{
					//テキストボックス全入力選択
					this.Dispatcher.InvokeAsync(() =>
					{
						var timeoutTask = System.Threading.Tasks.Task.Delay(0);
						(sender as TextBox).SelectAll();
					});
				};
			// Registered with handledEventsToo set to true, so the commit still runs when another
			// handler has already marked the focus change handled.
			AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus), true);
			KeyDown += new KeyEventHandler(OnKeyDown);
			ContextMenuOpening += OnContextMenuOpening;
			ContextMenuClosing += OnContextMenuClosing;
		}

		/// <summary>
		///  RenamePartTextBoxに紐づくコンテキストメニューが開いた時の処理
		/// </summary>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Opening the menu moves keyboard focus away from the box; clearing the flag keeps
			// that focus loss from committing and hiding it.
			hideWhenLostFocus = false;
		}

		/// <summary>
		///  RenamePartTextBoxに紐づくコンテキストメニューが閉じた時の処理
		/// </summary>
		private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			hideWhenLostFocus = true;
		}

		private void OnKeyDown(object sender, KeyEventArgs args)
        {
			switch (args.Key)
			{
				case Key.Enter:
                case Key.Tab:
                {//---- Enterキー，Tabキーの場合
					SetName();
					Hide();
					break;
				}
				case Key.Escape:
				{//---- Escapeキーの場合（SetNameは行わない）
					Hide();
					break;
				}
            }
        }

		private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
		{
			if(hideWhenLostFocus)
			{
				SetName();
				Hide();
			}
			else
			{ //フォーカスを失ったことで最初の名前に戻らないようにする
				// Sets the flag again so the next real focus loss commits, even if the
				// menu-closing handler has not run yet.
				hideWhenLostFocus = true;
			}
			
		}

		void SetName()
        {
			var sequence = Part?.Sequence;
            if (sequence is null)
            {
                return;
            }
			// The comparison is ordinal, so a change of letter case alone still counts as a
			// rename.
			if (string.Compare(Text, Part.Name, StringComparison.Ordinal) == 0)
            {//---- 変更がない場合は処理を行わない
				return;
			}

			// The rename runs inside a Transaction on the part's sequence, and the result of
			// SetName is stored on it.
			using(var t = new Transaction(sequence))
            {
				t.Result = Part.SetName(Text);
			}
		}

		public void Hide()
        {
			// With Part cleared, a later SetName returns early until a new Part is assigned.
			Part = null;
			Text = string.Empty;
			Visibility = Visibility.Hidden;
		}
    }
}
