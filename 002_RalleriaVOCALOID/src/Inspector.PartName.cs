/*
 * Edits the names of the sequence's selected parts. When the box gains focus it captures the
 * selected parts. On Tab, Enter or loss of focus it writes its text to those captured parts inside
 * one transaction. Escape clears the captured parts and shows the first selected part's name
 * again. Text that the view model pushes while the box has focus is held back and applied once
 * focus leaves, so it does not replace the user's edit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// パート名テキストボックス
/// </summary>
public class InspectorPartNameTextBox : EnableIMETextBox
{
	#region プロパティ

	#region private

	/// <summary>
	/// メインウィンドウ
	/// </summary>
	private MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;

	/// <summary>
	/// メインビューモデル
	/// </summary>
	private MainViewModel? MainVM => this.MainWindow?.DataContext as MainViewModel;

	/// <summary>
	/// シーケンス
	/// </summary>
	private WIVSMSequence? VSMSequence => this.MainVM?.VSMSequence;

	/// <summary>
	/// 対象のパート
	/// </summary>
	private List<WIVSMPart> targetParts = [];

	/// <summary>
	/// テキストボックスフォーカスフラグ
	/// </summary>
	private bool hasFocus = false;

	/// <summary>
	/// 次のテキスト
	/// </summary>
	private string? nextText = null;

	#endregion

	#endregion

	#region 関数

	#region コンストラクタ

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public InspectorPartNameTextBox()
	{
		this.MaxLength = Design.Sequence.maxPartNameLength;

		this.GotFocus += (sender, e) =>
		{
			this.hasFocus = true;
			if(this.VSMSequence is { } sequence) {
				// The commit later writes to the list captured here instead of reading the
				// selection again.
				this.targetParts = sequence.SelectedParts;
			}
			else {
				this.targetParts = [];
			}
			
			// Selecting all text is queued on the dispatcher so that it runs after the current
			// focus event has been handled.
			_ = this.Dispatcher.InvokeAsync(async () => {
				await Task.Delay(0);
				(sender as TextBox)?.SelectAll();
			});
		};
		this.LostFocus += (sender, e) => this.OnLostFocus();
		this.PreviewKeyDown += this.OnPreviewKeyDown;
	}

	#endregion

	#region インターフェイス(MVVMのVとVMとの関係)

	public void SetText(string? text)
	{
		if(this.hasFocus) {
			// Null becomes empty so that a pending value is still recorded; OnLostFocus applies it
			// after committing.
			this.nextText = text ?? string.Empty;
		}
		else {
			this.Text = text;
		}
	}

	#endregion

	#region private

	private void OnPreviewKeyDown(object sender, KeyEventArgs e)
	{
		void Unfocus() => this.MainWindow?.xTrackEditorDiv?.xTrackEditorDivision?.xTrackView?.Focus();

		switch(e.Key) {
			case Key.Tab or Key.Enter:
				// Moving focus away then runs OnLostFocus, which commits the same text again, but
				// parts that already carry this name are skipped.
				this.SetPartNameToSequence(this.targetParts, this.Text);
				Unfocus();
				break;
			case Key.Escape:
				// Unfocusing then runs the lost-focus commit, which changes nothing because the
				// captured parts are cleared here.
				this.targetParts = [];
				this.Text = this.VSMSequence?.FirstSelectedPart?.Name ?? string.Empty;
				Unfocus();
				break;
		}
	}

	private void OnLostFocus()
	{
		// The commit must run before the captured parts are cleared.
		this.SetPartNameToSequence(this.targetParts, this.Text);

		this.hasFocus = false;

		this.targetParts = [];

		if(this.nextText != null) {
			this.Text = this.nextText;
			this.nextText = null;
		}
	}

	private void SetPartNameToSequence(List<WIVSMPart> parts, string name)
	{
		WIVSMSequence? sequence = this.VSMSequence;
		if(sequence == null)
			return;

		if(parts == null || parts.Count == 0)
			return;

		string str = name ?? string.Empty;

		// All renames share one transaction, and the first SetName that returns false stops the
		// loop.
		using var transaction = new Transaction(sequence);
		foreach(var part in parts) {
			if(part.Name != str) {
				transaction.Result = part.SetName(str);
				if(!transaction.Result)
					break;
			}
		}
	}

	#endregion

	#endregion
}
