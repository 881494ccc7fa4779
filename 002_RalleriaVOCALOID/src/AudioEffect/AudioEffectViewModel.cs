/*
 * Keeps the sequence-side effect chain of one target effect manager in step with the engine-side
 * effect block, and tells the view when either changes. UI edits go through InsertAudioEffect,
 * RemoveAudioEffect and RemoveAudioAllEffect on the manager. The sequence's update observer then
 * reports inserts, removals, moves, bypass changes and parameter changes. OnUpdateObserverNotified
 * applies them to the engine block and raises UpdateViewEvent for changes to the target manager.
 * The target manager is set through UpdateAudioEffect, and its block is looked up again on each
 * access.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.AudioEffect
{
	/// <summary>
	/// <see cref="AudioEffectStackPanel"/>のViewModelクラス
	/// </summary>
	[SuppressMessage("Globalization", "CA1303:リテラル文字列をローカライズ可能にする", Justification = "暫定処置")]
	public class AudioEffectViewModel : DependencyObject
	{
		/// <summary>
		/// 画面の更新通知イベント
		/// </summary>
		public event UpdateViewCallback? UpdateViewEvent;
		/// <summary>
		/// VOCALOIDオブジェクト
		/// </summary>
		public WIVSMSequence? VSMSequence => (Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel vm ? vm.VSMSequence : null;
		/// <summary>
		/// UI表示対象のVSMエフェクトマネージャー
		/// </summary>
		public WIVSMEffectManager? UITargetEffectManager { get; private set; }
		/// <summary>
		/// UI表示対象のVEMエフェクトブロック
		/// </summary>
		public WEffectBlock? UITargetEffectBlock => App.EffectEngine?.EffectBlockOf(UITargetEffectManager?.Parent);


		#region 本クラスのメソッド

		/// <summary>
		/// AUDIOエフェクトの挿入
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>処理結果</returns>
		public bool InsertAudioEffect(string guid)
		{
			// Both the manager and its engine block must exist; a manager whose parent has no
			// effect block fails here.
			if (null == UITargetEffectBlock ||
				null == UITargetEffectManager)
			{
				return false;
			}

			// Inserting at index NumAudioEffect appends the new effect after the current last one.
			WIVSMAudioEffect? audioEffect = UITargetEffectManager.InsertAudioEffect(UITargetEffectManager.NumAudioEffect, guid);
			if (null == audioEffect)
			{
				return false;
			}
			// A null result from AddLoadEffect makes the negated value null, and ?? true turns
			// that into failure, the same as an effect that is not initialized.
			if (!UITargetEffectBlock.AddLoadEffect(audioEffect.Id)?.IsInitialized() ?? true)
			{
				return false;
			}

			{ // BY-PASSの設定
				WEffectBlock block = UITargetEffectBlock;
				if (null != block)
				{
					// The bypass state read back from the loaded block is copied onto the sequence
					// effect. SetBypass is called only when the two differ.
					bool bypass = block.GetBypass(audioEffect.Id);
					if ((audioEffect.IsBypassed != bypass) &&
						!audioEffect.SetBypass(bypass))
					{
						return false;
					}
				}
			}
			{ // パラメーターの設定
				string[]? names = UITargetEffectBlock.GetEditableParameterNames(audioEffect.Id);
				if (null == names)
				{
					return false;
				}
				foreach (string name in names)
				{
					// float.MinValue is treated as a failed read. Otherwise each editable
					// parameter's current engine value is added to the sequence effect, so three
					// editable names add three float values.
					float value = UITargetEffectBlock.GetParameterValue(audioEffect.Id, name);
					if (float.MinValue == value)
					{
						return false;
					}
					if (null == audioEffect.AddValueFloat(name, value))
					{
						return false;
					}
				}
			}

			return true;
		}
		/// <summary>
		/// AUDIOエフェクトの削除
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>処理結果</returns>
		public bool RemoveAudioEffect(string guid)
		{
			if (null == UITargetEffectBlock ||
				null == UITargetEffectManager)
			{
				return false;
			}

			ulong numBlockEffect = UITargetEffectBlock.NumEffect;
			ulong numManagerEffect = UITargetEffectManager.NumAudioEffect;
			// For an audio part, the reverse and pitch-shift effects, when present, are taken out
			// of the manager's count before comparing it with the block's. Five manager effects
			// including both therefore match three block effects.
			if (UITargetEffectManager.Parent is WIVSMAudioPart)
			{
				// オーディオパートの場合、リバース/ピッチシフトは削除対象から除くMNT-2025_0058_006
				if (null != UITargetEffectManager.GetAudioEffect(WEffectController.ReverseGUID))
					numManagerEffect--;
				if (null != UITargetEffectManager.GetAudioEffect(WEffectController.PitchShiftGUID))
					numManagerEffect--;
			}
			// A count mismatch means the two chains are out of step, so nothing is removed.
			if (numBlockEffect != numManagerEffect)
			{
				return false;
			}

			ulong numEffect = UITargetEffectManager.NumAudioEffect;
			// Walks the manager in order and removes the first effect whose Id equals the given
			// guid. A null entry or no match returns false.
			for (ulong id = 0; id < numEffect; id++)
			{
				WIVSMAudioEffect? effect = UITargetEffectManager.GetAudioEffect(id);
				if (null == effect)
				{
					return false;
				}
				if (guid == effect.Id)
				{
					return UITargetEffectManager.RemoveAudioEffect(effect);
				}
			}
			return false;
		}

		public bool RemoveAudioAllEffect()
		{
			if (null == UITargetEffectBlock ||
				null == UITargetEffectManager)
			{
				return false;
			}

			ulong numBlockEffect = UITargetEffectBlock.NumEffect;
			ulong numManagerEffect = UITargetEffectManager.NumAudioEffect;
			if (UITargetEffectManager.Parent is WIVSMAudioPart)
			{
				// オーディオパートの場合、リバース/ピッチシフトは削除対象から除くMNT-2025_0058_006
				if (null != UITargetEffectManager.GetAudioEffect(WEffectController.ReverseGUID))
					numManagerEffect--;
				if (null != UITargetEffectManager.GetAudioEffect(WEffectController.PitchShiftGUID))
					numManagerEffect--;
			}
			if (numBlockEffect != numManagerEffect)
			{
				return false;
			}

			// Keeps removing the effect at index 0 until the manager reports none. A failed lookup
			// or removal stops the loop with false.
			while (0 < UITargetEffectManager.NumAudioEffect)
			{
				WIVSMAudioEffect? effect = UITargetEffectManager.GetAudioEffect(0);
				if (null == effect)
				{
					return false;
				}
				if (false == UITargetEffectManager.RemoveAudioEffect(effect))
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// VOCALOIDオブジェクトの更新
		/// </summary>
		/// <param name="kind">VOCALOIDシステムから通知されたVOCALOIDオブジェクト更新の内容</param>
		/// <param name="addition">指定kindとペアで使うオブジェクト</param>
		public void UpdateAudioEffect(UpdateAudioEffectKind kind, object? addition = null)
		{
			switch (kind)
			{
				case UpdateAudioEffectKind.Sequence:
					{
						UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged);
					}
					break;

				case UpdateAudioEffectKind.UpdateObserver:
					{
						// The mixer, wave and style view models each hand this on, so the handler
						// is taken off first: one handler per observer.
						WIVSMUpdateObserver? observer = App.Shared?.Document?.Sequence?.UpdateObserver;
						if (null != observer)
						{
							observer.Notified -= OnUpdateObserverNotified;
							observer.Notified += OnUpdateObserverNotified;
						}
					}
					break;

				case UpdateAudioEffectKind.UITargetEffectManager:
					{
						UITargetEffectManager = addition as WIVSMEffectManager;
						// The view is told unless a manager was given but no effect block exists
						// for it. Clearing the target to null always notifies.
						if (null == UITargetEffectManager ||
							null != UITargetEffectBlock)
						{
							UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.UITargetEffectManagerChanged);
						}
					}
					break;
			}
		}
		/// <summary>
		/// VOCALOIDシステムからの通知を受け取る
		/// </summary>
		/// <param name="e">VOCALOIDシステム変更通知のイベントデータ</param>
		private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
		{
			List<object> info = new();
			// The first object decides which manager and effect block every object in the
			// notification is applied to.
			if (e.ObjectsType == typeof(WIVSMAudioEffect)) // 音声エフェクトに対する操作
			{
				if ((e.Objects[0] as WIVSMAudioEffect)?.Parent is not WIVSMEffectManager effectManager)
				{
					return;
				}
				if (App.EffectEngine?.EffectBlockOf(effectManager.Parent) is not WEffectBlock effectBlock)
				{
					return;
				}
				if (e.NotifyType == VSMNotifyType.DidInsert)
				{
					var list = new List<WIVSMAudioEffect>();
					foreach (var vsmEffect in e.Objects.OfType<WIVSMAudioEffect>())
					{
						string id = vsmEffect.Id;
						if (!WEffectController.IsVirtualEffect(id))
						{
							// A non-virtual inserted effect whose stored value count differs from
							// its number of editable parameters throws instead of being loaded.
							if (WEffectControllerExtension.NumEditableParameter(id) != (long)vsmEffect.NumValue)
							{
								throw new System.ApplicationException("AUDIOエフェクトのパラメーター数が不正");
							}
							list.Add(vsmEffect);
						}
					}

					// 挿入対象のAUDIOエフェクト数を取得
					ulong numTargetEffect = effectManager.NumAudioEffect;
					// Walking the manager in order, rather than the notification list, loads
					// inserted effects front to back. Each computed block position then already
					// counts the effects loaded before it.
					for (ulong effectIndex = 0; effectIndex < numTargetEffect; effectIndex++)
					{
						WIVSMAudioEffect? vsmEffect = effectManager.GetAudioEffect(effectIndex);
						if (null != vsmEffect &&
							list.Contains(vsmEffect))
						{
							string id = vsmEffect.Id;
							// Effects already present in the block are not loaded again but are
							// still reported.
							if (null == effectBlock.EffectController(id))
							{
								// AUDIOエフェクトの挿入位置を取得
								ulong position = IndexOfAudioEffect(vsmEffect);
								// AUDIOエフェクトブロックにAUDIOエフェクトを挿入して読込
								if (!effectBlock.InsertLoadEffect(id, position)?.IsInitialized() ?? true)
								{
									// A failed load stops handling of the remaining inserted
									// effects.
									break;
								}
								// エフェクトにシーケンスのデータを同期させる
								if (!App.EffectEngine?.SynchronizeAudioEffect(vsmEffect) ?? false) break;
							}
							if (effectManager.Equals(UITargetEffectManager))
							{
								info.Add(vsmEffect);
							}
						}
					}
				}
				else
				{
					foreach (var vsmEffect in e.Objects.OfType<WIVSMAudioEffect>())
					{
						string id = vsmEffect.Id;
						if (!WEffectController.IsVirtualEffect(id))
						{
							switch (e.NotifyType)
							{
								case VSMNotifyType.DidRemove:
									{
										// AUDIOエフェクトブロックからAUDIOエフェクトを解放
										if (null != effectBlock.EffectController(id) &&
											!effectBlock.UnloadEffect(id))
										{
											continue;
										}
										// This line is reached when the unload succeeded or the
										// block never held the effect. Only effects of the target
										// manager are reported.
										if (effectManager.Equals(UITargetEffectManager))
										{
											info.Add(vsmEffect);
										}
									}
									break;

								case VSMNotifyType.DidUpdatePos:
									{
										// AUDIOエフェクトブロック内のエフェクトの位置を変更
										int effectIndex = effectBlock.IndexOf(id);
										// Moves the block entry from its current index to the
										// position counted by IndexOfAudioEffect. A failed move,
										// or an effect of another manager, is not reported.
										ulong position = IndexOfAudioEffect(vsmEffect);
										if (!effectBlock.MoveEffect((ulong)effectIndex, position) ||
											!effectManager.Equals(UITargetEffectManager))
										{
											continue;
										}
										info.Add(vsmEffect);
									}
									break;

								case VSMNotifyType.DidUpdateEffectBypass:
									{
										// AUDIOエフェクトブロック内のエフェクトのバイパスを設定
										if (effectBlock.SetBypass(vsmEffect.Id, vsmEffect.IsBypassed) &&
											effectManager.Equals(UITargetEffectManager))
										{
											info.Add(vsmEffect);
										}
									}
									break;
							}
						}
					}
				}
			}
			else if (e.ObjectsType == typeof(WIVSMEffectValue)) // 音声エフェクトのパラメーターに対する操作
			{
				if ((((e.Objects[0] as WIVSMEffectValue)?.Parent as WIVSMAudioEffect)?.Parent is not WIVSMEffectManager effectManager) ||
					App.EffectEngine?.EffectBlockOf(effectManager.Parent) is not WEffectBlock effectBlock)
				{
					return;
				}

				if (e.NotifyType == VSMNotifyType.DidUpdateValue)
				{
					foreach (var value in e.Objects.OfType<WIVSMEffectValue>())
					{
						// Values of virtual effects are skipped. The others are written into the
						// block by effect id and parameter name, using the raw float.
						if (((value.Parent as WIVSMAudioEffect)?.Id is string effectGuid) &&
							!WEffectController.IsVirtualEffect(effectGuid))
						{
							// エフェクトブロック中のAudioEffectのパラメータを更新
							if (effectBlock.SetParameterValue(effectGuid, value.Name, value.RawFloat))
							{
								if (effectManager.Equals(UITargetEffectManager))
								{
									info.Add(value);
								}
							}
						}
					}
				}
			}
			// エフェクト更新通知発行
			if (0 < info.Count)
			{
				// The view is notified once per notification, and only if at least one effect or
				// value of the target manager changed.
				UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e, info);
			}
		}
		/// <summary>
		/// AUDIOエフェクトのエフェクトブロック内でのインデックスを取得(オーディオパートでは仮想エフェクトを除いて数える)
		/// </summary>
		/// <param name="audioEffect">インデックスを取得するAUDIOエフェクト</param>
		/// <returns>エフェクトブロック内のインデックス</returns>
		public ulong IndexOfAudioEffect(WIVSMAudioEffect audioEffect)
		{
			// 引数がnullの場合は、Exceptionを投げる
			if (null == audioEffect)
			{
				// Both null checks throw ArgumentNullException, so callers must pass an effect
				// that belongs to a manager.
				throw new System.ArgumentNullException("audioEffect", "AUDIOエフェクトオブジェクトがnull");
			}

			WIVSMEffectManager? effectManager = audioEffect.Parent;
			if (null == effectManager)
			{
				throw new System.ArgumentNullException("audioEffect", "AUDIOエフェクトマネージャオブジェクトがnull");
			}

			// For an audio part, virtual effects take no slot in the block, so only the
			// non-virtual effects before the given one are counted. With manager order [V, A, B]
			// and V virtual, B maps to 1. An effect that is not found throws ApplicationException.
			if (effectManager.Parent is WIVSMAudioPart)
			{
				ulong effectIndex = 0;
				for (ulong i = 0; i < effectManager.NumAudioEffect; i++)
				{
					WIVSMAudioEffect? effect = effectManager.GetAudioEffect(i);
					if (null != effect)
					{
						if (audioEffect.Equals(effect))
						{
							return effectIndex;
						}
						if (!WEffectController.IsVirtualEffect(effect.Id))
						{
							effectIndex++;
						}
					}
				}
				throw new System.ApplicationException("AUDIOエフェクトマネージャーに指定AUDIOエフェクトオブジェクトが存在しない");
			}
			else
			{
				// For other parents, the manager's own index is used unchanged.
				return effectManager.IndexOfAudioEffect(audioEffect);
			}
		}

		#endregion


		#region コマンド

		/// <summary>
		/// AUDIOエフェクト回路削除コマンド
		/// </summary>
		public static DelegateCommand DeleteEffectCommand { get; private set; } = new DeleteEffectCommand();

		/// <summary>
		/// AUDIOエフェクト回路全部削除コマンド
		/// </summary>
		public static DelegateCommand DeleteAllEffectCommand { get; private set; } = new DeleteAllEffectCommand();

		#endregion
	}
}
