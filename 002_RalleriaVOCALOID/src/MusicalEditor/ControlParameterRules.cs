using System;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The control-parameter area's value scale (a point's y to a value, a value to its y), kept
    /// apart from the views so it runs without a window.
    /// </summary>
    public static class ControlParameterRules
    {
        /// <summary>
        /// The value drawn at y. The drawing area starts topOffset below the view's top: its top
        /// gives max and its bottom (drawHeight further down) gives min. Min 0, max 127 and a
        /// drawHeight of 254 give a scale of 0.5, so y = topOffset + 54 gives (254 - 54) * 0.5 =
        /// 100. The value is rounded half away from zero and kept in min..max. With
        /// snapToDefault (pitch bend), a value within one scale step of zero becomes the default,
        /// so the centre line is easy to hit when the range is large for the pixel height.
        /// </summary>
        public static int ValueAt(double y, double drawHeight, double topOffset, int min, int max, int defaultValue, bool snapToDefault)
        {
            if (drawHeight <= 0)
            {
                return defaultValue;
            }
            double scale = (double)(max - min) / drawHeight;
            y -= topOffset;
            int value = (int)Math.Round((drawHeight - y) * scale + min, MidpointRounding.AwayFromZero);
            value = Math.Max(min, Math.Min(max, value));
            if (snapToDefault && -scale < value && value < scale)
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// The y a value is drawn at: the inverse of <see cref="ValueAt"/> before rounding, max at
        /// topOffset and min at topOffset + drawHeight.
        /// </summary>
        public static double YOf(double value, double drawHeight, double topOffset, int min, int max)
        {
            if (max == min)
            {
                return topOffset + drawHeight;
            }
            return topOffset + drawHeight - (value - min) * (drawHeight / (max - min));
        }
    }
}
