using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{

	/// <summary>
	/// <see cref="AudioEffectStackPanel"/>
	/// 制御ビヘイビアクラス
	/// </summary>
	[SuppressMessage("Naming", "CA1715:識別子には型パラメーターの接頭辞 T が必要です", Justification = "暫定処置")]
	public class AudioEffectStackPanelBehaviorBase : Microsoft.Xaml.Behaviors.Behavior<AudioEffectStackPanel>
	{
		/// <summary>
		/// ビヘイビアモード
		/// </summary>
		protected enum BehaviorMode
		{
			/// <summary>
			/// 待機状態
			/// </summary>
			Idle,

			/// <summary>
			/// エフェクトまたはAUX DragWAIT
			/// </summary>
			EffectDragWait,

			/// <summary>
			/// エフェクト移動
			/// </summary>
			EffectMove,
		};
		/// <summary>
		/// ビヘイビアモード
		/// </summary>
		protected static BehaviorMode _s_Mode
		{
			// Static, so the mode is shared by every behavior instance; the three behaviors act as
			// one state machine switched by this value.
			get;
			set;
		}
		/// <summary>
		/// AudioEffectStackPanelドラッグ開始過渡状態認識キャンセル範囲
		/// </summary>
		protected static Size SizeAsobi
		{
			// Half-size of the dead zone around the press point; Inflate by 2 makes a 4x4
			// rectangle centred on it.
			get
			{
				return new(2, 2);
			}
		}

		/// <summary>
		/// AudioEffectStackPanelドラッグ開始マウス位置
		/// </summary>
		protected static Point _s_PtDownAudioEffectStackPanel
		{
			get;
			set;
		}
		/// <summary>
		/// AudioEffectStackPanelドラッグ開始過渡状態認識キャンセル範囲
		/// </summary>
		protected static Rect _s_RectAsobiAudioEffectStackPanel
		{
			get;
			set;
		}
		/// <summary>
		/// ドラッグされたエフェクト
		/// </summary>
		protected static EffectBase? _s_EffectControl
		{
			get;
			set;
		}
		/// <summary>
		/// エフェクト移動Adorner
		/// </summary>
		protected static DragUserControlAdorner? _s_DragAdorner
		{
			get;
			set;
		}
		/// <summary>
		/// エフェクト挿入Adorner
		/// </summary>
		protected static EffectInsertionAdorner? _s_InsertionAdorner
		{
			get;
			set;
		}
		/// <summary>
		/// ViewModel
		/// </summary>
		protected AudioEffectViewModel? _vm
		{
			get;
			set;
		}

		/// <summary>
		/// ビヘイビアのアタッチ
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// The DataContext is read once at attach time; a later change is not picked up.
			_vm = AssociatedObject?.DataContext as AudioEffectViewModel;
		}
		/// <summary>
		/// ビヘイビアのデタッチ
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			_vm = null;
		}

	}

}
