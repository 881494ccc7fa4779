/*
 * Builds one semi-transparent image of several UserControls stacked top to bottom and shows it in
 * the adorner layer as a drag preview. The constructor draws each control into a DrawingVisual,
 * rasterizes that into a bitmap and attaches it to the shared TranslateTransform.
 * SetScreenPosition then moves the preview by rewriting that transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ドラッグ処理を実装したAdornerクラス
    /// </summary>
    public class DragUserControlAdorner : ControlAdornerBase
    {
        private readonly TranslateTransform translate = new TranslateTransform(0, 0);
        private Point offset;

        public DragUserControlAdorner(UIElement adornedElement, UserControl[] draggedControls, Point offset)
            : base(adornedElement)
        {
            // Null or empty input returns early and leaves the adorner with nothing to draw.
            if (adornedElement is null || draggedControls is null) return;
            if (draggedControls.Length == 0) return;

            // 複数の行を同時にドラッグする処理
            // 各行の縦幅を合計した高さを持ったレンダーターゲットに、順に書き込むことで、
            // まるで複数行がまとめてドラッグされているかのごとく見せる

            // 縦に並んだ行の高さの合計
            double totalHeight = 0d;

            // 全ての行に共通の横幅
            // ドラッグ時は横幅全体が表示されるよう、行の横幅に合わせて表示を切り捨てる
            // このとき、1文字でも選択されていれば行の横幅は全体としてしまうので、それに合わせる
            // そのため、先頭行の横幅を仮として採用しておく
            double width = draggedControls[0].ActualWidth;

            // そのままではサイズ取得もレンダリングもできないため、直に描画を行う場所を作る
            var drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // 各行をレンダリングする
                for (int i = 0; i < draggedControls.Length; i++)
                {
                    // Each control is painted through a VisualBrush at the running height, so rows
                    // 20 and 30 high are drawn at y=0 and y=20, for a total height of 50.
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(draggedControls[i]);
                    var draggedControlsVisualBrush = new VisualBrush(draggedControls[i]);
                    drawingContext.DrawRectangle(draggedControlsVisualBrush, null, new Rect(new Point(0, totalHeight), bounds.Size));
                    totalHeight += bounds.Height;
                }
            }

            // 必要な大きさのレンダーターゲットを用意してレンダリング
            var bitmap = new RenderTargetBitmap((int)width, (int)totalHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);

            // 画面に表示してつかめるように
            Image image = new Image();
            image.Source = bitmap;
            var contentPresenter = new ContentPresenter { Content = image, Opacity = 0.7 };

            // Visualのコレクションに保持し、描画を行うようにする
            AdornerVisual.Children.Add(contentPresenter);

            // 移動用の座標を更新するため、TranslateTransformを設定する
            contentPresenter.RenderTransform = translate;

            // 要素のサイズを実際の大きさにするため切り詰められないように設定する
            contentPresenter.HorizontalAlignment = HorizontalAlignment.Left;
            contentPresenter.VerticalAlignment = VerticalAlignment.Top;

            this.offset = offset;
        }

        /// <summary>
        /// スクリーン座標を使用しAdorner座標を移動します
        /// </summary>
        public void SetScreenPosition(System.Windows.Point screenPosition)
        {
            Point point = this.AdornedElement.PointFromScreen(screenPosition);
            // The grab offset is subtracted so the grabbed point stays under the cursor. When
            // AdornerLayer is null, Update is skipped.
            this.translate.X = point.X - this.offset.X;
            this.translate.Y = point.Y - this.offset.Y;
            this.AdornerLayer?.Update();
        }
    }
}
