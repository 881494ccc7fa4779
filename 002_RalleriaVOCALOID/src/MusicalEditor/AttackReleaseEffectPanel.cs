/*
 * Draws a grid of effect icons four to a row, each 66 by 66 with a 3-unit gap, and turns clicks
 * into selection changes. OnRender, HitTest, RestoreSelectIcon and UpdatePanelHeight each compute
 * the same grid layout on their own, so a change to the constants or the layout math must be made
 * in all of them. Icons is filled by the owning control; HitTest and DeselectAll change IsSelected
 * and ask for a redraw. HitTest reads the MusicalEditorViewModel from DataContext to apply or
 * reset the chosen effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Ralleria.VOCALOID.MusicalEditor
{
    public class AttackReleaseEffectPanel : Control
    {
        private const int iconWidth = 66;

        private const int iconHeight = 66;

        private const int iconMargin = 3;

        private const int iconTitleBottomMargin = 3;

        private const int iconFontSize = 7;

        private const int iconHighlightThickness = 2;

        private const string iconNoImageText = "No Image";

        private const int iconNoImageTextMargin = 5;

        /// <summary>
        /// Characters cut from the end of a title per step while shrinking it to fit.
        /// </summary>
        private const int titleRemoveLength = 2;

        private const int columnSize = 4;

        /// <summary>
        /// Factor passed when an icon is first chosen with a click.
        /// </summary>
        private const float factorDefaultValue = 1.0f;

        public List<AttackReleaseEffectIcon> Icons { get; private set; } = new List<AttackReleaseEffectIcon>();

        private Brush brushNoImageIconBackground;

        /// <summary>
        /// tmpRect and tmpPt are scratch values reused for each icon, so they hold no state between
        /// calls.
        /// </summary>
        private Rect tmpRect;

        private Point tmpPt;

        private Typeface iconTypeface { get => new Typeface("Segoe UI"); }

        public AttackReleaseEffectPanel()
        {
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Resolved once on first load, after which the handler removes itself; until then the
            // no-image background is null.
            this.brushNoImageIconBackground = this.GetFreezedBrush("BrushFF101010");
            this.Loaded -= OnLoaded;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
            {
                return;
            }

            // y of the current row; it starts at the top margin and grows by 69 each time a new
            // row begins.
            int row = iconMargin;
            for( int i = 0; i < this.Icons.Count; i++)
            {
                var icon = this.Icons[i];

                int column = i % columnSize;
                if (i != 0 && column == 0)
                {
                    row += iconHeight + iconMargin;
                }
                // For example, icon 5 is in column 1 of the second row: x = 66 + 3 = 69 and y = 3
                // + 69 = 72.
                tmpRect.X = (column * iconWidth) + (column * iconMargin);
                tmpRect.Y = row;
                tmpRect.Width = iconWidth;
                tmpRect.Height = iconHeight;

                if (string.IsNullOrEmpty(icon.ImagePath) == false && File.Exists(icon.ImagePath) == true)
                {
                    // A new bitmap is loaded from the path each time the panel renders, and only
                    // when that file exists.
                    var image = new BitmapImage(new Uri(icon.ImagePath, UriKind.RelativeOrAbsolute));
                    drawingContext.DrawImage(image, tmpRect);
                }
                else
                {
                    // If no image, fill the image area with dark gray brush and display "no image" text instead of drawing image.
                    drawingContext.DrawRectangle(this.brushNoImageIconBackground, null, tmpRect);

                    var noImageTypeface = iconTypeface;
                    var noImageText = new FormattedText(iconNoImageText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, noImageTypeface, iconFontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    tmpPt.X = tmpRect.X + iconNoImageTextMargin;
                    tmpPt.Y = tmpRect.Top + iconNoImageTextMargin;
                    drawingContext.DrawText(noImageText, tmpPt);
                }

                var formatedText = new FormattedText(icon.Title, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, iconTypeface, iconFontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // Titles wider than the icon are cut from the end, 2 characters at a time, until
                // the width is below 66; the result is centred across the icon and placed 3 units
                // above its bottom edge.
                if (iconWidth < formatedText.Width)
                {
                    string titleText = formatedText.Text;
                    // If the title width is greater than the icon width, remove the string of specificatied length from the end of the text until fit the icon width.
                    while (string.IsNullOrEmpty(titleText) == false)
                    {
                        titleText = titleText.Substring(0, titleText.Length - titleRemoveLength);
                        var tmpformatedText = new FormattedText(titleText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, iconTypeface, iconFontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        if (tmpformatedText.Width < iconWidth)
                        {
                            formatedText = tmpformatedText;
                            break;
                        }
                    }
                }
                tmpPt.X = tmpRect.X + tmpRect.Width / 2d - formatedText.Width / 2d;
                tmpPt.Y = tmpRect.Bottom - formatedText.Height - iconTitleBottomMargin;
                drawingContext.DrawText(formatedText, tmpPt);

                if (icon.IsSelected == true)
                {
                    // A selected icon gets a 2-unit white border drawn over its image and title.
                    drawingContext.DrawRectangle(null, new Pen(Brushes.White, iconHighlightThickness), tmpRect);
                }
            }
        }
        #region GUI Method

        /// <summary>
        /// Returns null without a MusicalEditorViewModel data context or when the point is on no
        /// icon. Clicking a selected icon deselects it and resets the effect; clicking another icon
        /// deselects all in this panel, selects it and applies it with factor 1.0. Other panels are
        /// not touched here.
        /// </summary>
        public AttackReleaseEffectIcon HitTest(Point pt, bool isAttack)
        {
            if (!(this.DataContext is MusicalEditorViewModel viewModel))
            {
                return null;
            }

            int row = iconMargin;
            for (int i = 0; i < this.Icons.Count; i++)
            {
                var icon = this.Icons[i];

                int column = i % columnSize;
                if (i != 0 && column == 0)
                {
                    row += iconHeight + iconMargin;
                }
                tmpRect.X = (column * iconWidth) + (column * iconMargin);
                tmpRect.Y = row;
                tmpRect.Width = iconWidth;
                tmpRect.Height = iconHeight;

                if (tmpRect.Contains(pt) == true)
                {
                    if (icon.IsSelected == true)
                    {
                        icon.IsSelected = false;
                        viewModel.ResetAttackReleaseEffect(isAttack);
                    }
                    else
                    {
                        // Deselect other icon
                        var iconLength = this.Icons.Count;
                        for (int j= 0; j < iconLength; j++)
                        {
                            this.Icons[j].IsSelected = false;
                        }
                        icon.IsSelected = true;
                        viewModel.SetAttackReleaseEffect(icon, factorDefaultValue);
                    }
                    this.InvalidateVisual();
                    return icon;
                }
            }

            return null;
        }

        public void DeselectAll()
        {
            for( int i = 0; i < this.Icons.Count; i++)
            {
                this.Icons[i].IsSelected = false;
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Matches on both database ID and name ID and marks that icon selected; nothing is
        /// deselected here. It returns false for a null dvqm or scroll viewer, when no icon
        /// matches, or as soon as a null icon is met.
        /// </summary>
        public bool RestoreSelectIcon(Ralleria.VOCALOID.VSM.WIVSMDvqm dvqm, ScrollViewer scrollViewer, bool needsShowSelectedDvqm)
        {
            if (dvqm == null)
            {
                return false;
            }
            if (scrollViewer == null)
            {
                return false;
            }
            for (int i = 0; i < this.Icons.Count; i++)
            {
                var icon = this.Icons[i];
                if (icon == null)
                {
                    return false;
                }
                if (icon.DBID == dvqm.DBID && icon.NameID == dvqm.NameID)
                {
                    icon.IsSelected = true;
                    // Scroll until the icon to restore comes.
                    if (needsShowSelectedDvqm == true)
                    {
                        // Scroll offset is the icon's row times 69; for example icon 9 is in row
                        // 2, giving 138.
                        int column = i / columnSize;
                        int row = (column * iconWidth) + (column * iconMargin);
                        scrollViewer.ScrollToVerticalOffset(row);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Height is whole rows times 69, plus 69 for a partly filled row, plus the top margin: 9
        /// icons give 138 + 69 + 3 = 210, 8 give 141, and none give 3.
        /// </summary>
        public void UpdatePanelHeight()
        {
            int row = this.Icons.Count / columnSize;
            int iconHeightSum = (row * iconWidth) + (row * iconMargin);

            if (this.Icons.Count % columnSize != 0)
            {
                iconHeightSum += (iconHeight + iconMargin);
            }

            iconHeightSum += iconMargin;

            this.Height = iconHeightSum;
        }

        #endregion
    }
}
