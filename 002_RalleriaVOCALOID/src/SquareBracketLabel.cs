/*
 * A user control whose visuals come from its XAML, which InitializeComponent loads in the
 * constructor. The code only registers two dependency properties, a width and an icon, that the
 * markup and its users can bind.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// SquareBracketLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class SquareBracketLabel : UserControl
    {
        #region dependency property
        /// <summary>
        /// As dependency properties they support binding and styling. The width defaults to 0.0,
        /// and the icon, registered without metadata, defaults to null.
        /// </summary>
        public static readonly DependencyProperty SquareBracketLabelWidthProperty =
            DependencyProperty.Register(nameof(SquareBracketLabelWidth), typeof(double), typeof(SquareBracketLabel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty SquareBracketLabelIconProperty =
            DependencyProperty.Register(nameof(SquareBracketLabelIcon), typeof(object), typeof(SquareBracketLabel));
        #endregion

        #region public property
        public double SquareBracketLabelWidth
        {
            get => (double)GetValue(SquareBracketLabelWidthProperty);
            set => SetValue(SquareBracketLabelWidthProperty, value);
        }
        public object? SquareBracketLabelIcon
        {
            get => GetValue(SquareBracketLabelIconProperty);
            set => SetValue(SquareBracketLabelIconProperty, value);
        }
        #endregion

        #region public method
        public SquareBracketLabel()
        {
            InitializeComponent();
        }
        #endregion
    }
}
