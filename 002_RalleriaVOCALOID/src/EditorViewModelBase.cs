/*
 * Holds the zoom slider settings of an editor view: an initial value, a range and a per-step rate
 * for each axis. Converts a slider position into a zoom factor that grows geometrically with it.
 */
using System;
using System.Windows;
using DependencyObject = System.Windows.DependencyObject;

namespace Ralleria.VOCALOID
{
    public class EditorViewModelBase : DependencyObject
    {
        /// <summary>
        /// エディタ表示サイズを初期化する際の水平スライダーの値
        /// </summary>
        public double InitialHorizontalZoom { get; set; }

        /// <summary>
        /// エディタ表示サイズを初期化する際の垂直スライダーの値
        /// </summary>
        public double InitialVerticalZoom { set; get; }

        /// <summary>
        /// 水平スライダーの最小値
        /// </summary>
        public double HorizontalZoomMinimum { set; get; }
        /// <summary>
        /// 水平スライダーの最大値
        /// </summary>
        public double HorizontalZoomMaximum { set; get; }
        /// <summary>
        /// 水平スライダーの倍率(1目盛の変化値)
        /// </summary>
        public double HorizontalZoomMagnitude { set; get; }

        /// <summary>
        /// 垂直スライダーの最小値
        /// </summary>
        public double VerticalZoomMinimum { set; get; }
        /// <summary>
        /// 垂直スライダーの最大値
        /// </summary>
        public double VerticalZoomMaximum { set; get; }
        /// <summary>
        /// 垂直スライダーの倍率(1目盛の変化値)
        /// </summary>
        public double VerticalZoomMagnitude { set; get; }


        /// <summary>
        /// スライダーの値(整数)をズーム値に変化するメソッド
        /// </summary>
        public static double ZoomSliderValueToMagnitude(double v, double rate, double min, double step, double offset = 0.0)
        {
            // The factor is rate raised to the number of steps above min plus offset. Example:
            // rate 2, min 0, step 1, offset 0 and v 3 give 2^3 = 8, and v equal to min + offset
            // gives 1. step must not be zero.
            return Math.Pow(rate, (v - min - offset) / step);
        }
    }
}
