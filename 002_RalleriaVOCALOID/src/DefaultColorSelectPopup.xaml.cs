/*
 * Shows a grid of Border swatches for picking a track color index. Each swatch's DataContext holds
 * an int index. The constructor paints each swatch with the color TrackColorTable gives for that
 * index and hooks its click handler. Opening the popup outlines the swatch whose index equals
 * ColorIndex with the BrushFFFFFFFF resource and all others with BrushFF1A1A1A. Clicking a swatch
 * writes its index to ColorIndex, a dependency property that bindings can follow, and then closes
 * the popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public partial class DefaultColorSelectPopup : Popup
    {
        public static readonly DependencyProperty ColorIndexProperty =
            DependencyProperty.Register(nameof(ColorIndex), typeof(int), typeof(DefaultColorSelectPopup));



        public int ColorIndex
        {
            get { return (int)GetValue(ColorIndexProperty); }
            set { SetValue(ColorIndexProperty, value); }
        }



        public DefaultColorSelectPopup()
        {
            InitializeComponent();

            foreach (Border colorBorder in xColorsGrid.Children.OfType<Border>())
            {
                // The unboxing cast throws if a swatch's DataContext is not an int.
                SolidColorBrush colorBrush = new SolidColorBrush(TrackColorTable.GetTrackColor((int)colorBorder.DataContext));

                // A frozen brush is read-only and cheaper to render; the CanFreeze check avoids
                // the exception Freeze throws on brushes that cannot be frozen.
                if (colorBrush.CanFreeze)
                {
                    colorBrush.Freeze();
                }

                colorBorder.Background = colorBrush;
                colorBorder.MouseLeftButtonDown += OnTrackColorBorderMouseLeftButtonDown;
            }
        }



        private void OnPopupOpened(object sender, EventArgs e)
        {
            Brush defaultBrush = FindResource("BrushFF1A1A1A") as Brush;
            Brush selectedBrush = FindResource("BrushFFFFFFFF") as Brush;
            int colorIndex = ColorIndex;

            foreach (Border colorBorder in xColorsGrid.Children.OfType<Border>())
            {
                colorBorder.BorderBrush = ((int)colorBorder.DataContext == colorIndex) ? selectedBrush : defaultBrush;
            }
        }

        private void OnBaseBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse-down handled stops it from bubbling further up the element tree
            // from the popup's background.
            e.Handled = true;
        }

        private void OnTrackColorBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border is null)
            {
                return;
            }

            ColorIndex = (int)border.DataContext;
            IsOpen = false;
            e.Handled = true;
        }
    }
}
