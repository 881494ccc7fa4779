/*
 * Base class for the tempo header's behaviors. It caches the view model from the header's
 * DataContext when attached and clears it when detached. Mode, press point and track height are
 * static, so every behavior derived from this class shares one copy and they can pass the
 * interaction state between them.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using System.Windows;
    using Microsoft.Xaml.Behaviors;

    using VSM;

    /// <summary>
    /// テンポヘッダー動作の親
    /// </summary>
    public class TempoHeaderViewBehaviorBase : Behavior<TempoHeaderView>
    {
        /// <summary>
        /// 動作状態
        /// </summary>
        protected enum BehaviorMode
        {
            /// <summary>
            /// 待機状態
            /// </summary>
            Idle = 0,

            /// <summary>
            /// リサイズ中
            /// </summary>
            TrackHeightChange,

            /// <summary>
            /// リサイズハンドル上でマウスがダブルクリックされた
            /// </summary>
            IsDoubleClickBottomEdge,
        }

        protected static BehaviorMode _s_Mode { get; set; }
        protected static Point        _s_PtButtonDown { get; set; }
        protected static double       _s_TrackHeight { get; set; }
        /// <summary>
        /// Unlike the static state, _vm belongs to each instance and is read only once in
        /// OnAttached, so a DataContext set or replaced later does not reach it.
        /// </summary>
        protected TrackEditorViewModel _vm { get; set; }

        /// <summary>
        /// AttachしたときのDataContextを取得
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            _vm = AssociatedObject.DataContext as TrackEditorViewModel;
        }

        /// <summary>
        /// DetachしたときにDataContextをnullにしておく
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }
    }
}
