/*
 * Command that removes every effect of the view model's target effect manager inside one
 * transaction on the sequence. It is enabled only while that manager holds at least one effect.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.AudioEffect
{
	/// <summary>
	/// AUDIOエフェクト回路全部削除コマンド
	/// </summary>
	public class DeleteAllEffectCommand : DelegateCommand
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DeleteAllEffectCommand()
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
			var effectManager = AudioEffectVM?.UITargetEffectManager;
			return effectManager != null && effectManager.NumAudioEffect > 0;
		}
		/// <summary>
		/// エフェクト回路削除ボディー部
		/// </summary>
		/// <param name="parameter">パラメーター</param>
		private void ExecuteBody(object? parameter)
		{
			// Execution checks the sequence, view model, manager and effect count again, then
			// stores RemoveAudioAllEffect's outcome in the transaction's Result.
			if (VSMSequence is not WIVSMSequence sequence ||
				AudioEffectVM is not AudioEffectViewModel viewModel ||
				viewModel.UITargetEffectManager is not WIVSMEffectManager effectManager)
			{
				return;
			}

			if (effectManager.NumAudioEffect == 0)
			{
				return;
			}
			using (Transaction transaction = new(sequence))
			{
				transaction.Result = viewModel.RemoveAudioAllEffect();
			}
		}
	}
}
