/*
 * Command that removes the single effect whose context menu invoked it, inside one transaction on
 * the sequence.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.AudioEffect
{
	/// <summary>
	/// AUDIOエフェクト回路削除コマンド
	/// </summary>
	public class DeleteEffectCommand : DelegateCommand
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DeleteEffectCommand()
		{
			Set(CanExecuteBody, ExecuteBody);
		}
		/// <summary>
		/// エフェクト回路削除ボディー部
		/// </summary>
		/// <param name="parameter">パラメーター</param>
		/// <returns>実行可否</returns>
		private bool CanExecuteBody(object? parameter)
		{
			if (AudioEffectVM is not AudioEffectViewModel viewModel)
			{
				return false;
			}
			// The parameter must be a MenuItem whose parent ContextMenu was opened on an effect
			// control; any other parameter disables the command.
			if (((parameter as System.Windows.Controls.MenuItem)?.Parent as System.Windows.Controls.ContextMenu)?.PlacementTarget is not EffectBase)
			{
				return false;
			}
			return null != viewModel.UITargetEffectManager;
		}
		/// <summary>
		/// エフェクト回路削除ボディー部
		/// </summary>
		/// <param name="parameter">パラメーター</param>
		private void ExecuteBody(object? parameter)
		{
			if (VSMSequence is not WIVSMSequence sequence ||
				AudioEffectVM is not AudioEffectViewModel viewModel ||
				((parameter as System.Windows.Controls.MenuItem)?.Parent as System.Windows.Controls.ContextMenu)?.PlacementTarget is not EffectBase effectControl)
			{
				return;
			}
			using (Transaction transaction = new(sequence))
			{
				// The effect is identified by the control's EffectGuid, and the removal's outcome
				// becomes the transaction's Result.
				transaction.Result = viewModel.RemoveAudioEffect(effectControl.EffectGuid);
			}
		}
	}
}
