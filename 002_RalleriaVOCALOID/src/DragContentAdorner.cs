/*
 * Shows a semi-transparent bitmap snapshot of a dragged UserControl in the adorner layer and moves
 * it with the pointer. The constructor renders the control once and attaches the snapshot to the
 * shared TranslateTransform. SetScreenPosition then only rewrites that transform's X and Y.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID
{
    public class DragContentAdorner : ControlAdornerBase
    {
        private readonly ContentPresenter contentPresenter;
        private readonly TranslateTransform translate = new TranslateTransform(0, 0);
        private Point offset;

        public DragContentAdorner(UIElement adornedElement, object draggedData, DataTemplate dataTemplate, Point offset)
            : base(adornedElement)
        {
            // Any payload that is not a UserControl returns early, so no snapshot is added and
            // offset keeps its default value.
            if (draggedData is not UserControl usc) return;
            Image image = new Image();
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)usc.ActualWidth, (int)usc.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(usc);
            image.Source = bitmap;
            this.contentPresenter = new ContentPresenter { Content = image, ContentTemplate = dataTemplate, Opacity = 0.7 };

            //  Visualのコレクションに保持し、描画を行います
            AdornerVisual.Children.Add(this.contentPresenter);

            //  移動用の座標を更新するため、TranslateTransformを設定します
            this.contentPresenter.RenderTransform = this.translate;

            //  要素のサイズを実際の大きさにするため切り詰められないように設定
            this.contentPresenter.HorizontalAlignment = HorizontalAlignment.Left;
            this.contentPresenter.VerticalAlignment = VerticalAlignment.Top;

            this.offset = offset;
        }

        /// <summary>
        /// スクリーン座標を使用しAdorner座標を移動します
        /// </summary>
        public void SetScreenPosition(Point screenPosition)
        {
            Point point = this.AdornedElement.PointFromScreen(screenPosition);
            // Subtracting the grab offset keeps the grabbed point under the cursor: an offset of
            // (10,5) and a local point of (110,45) give a translation of (100,40).
            this.translate.X = point.X - this.offset.X;
            this.translate.Y = point.Y - this.offset.Y;
            this.AdornerLayer?.Update();
        }
    }
}
