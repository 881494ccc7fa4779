/*
 * Extends Style with a settable Name. Name starts empty and is filled only by the string
 * constructor.
 */
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VSStyle
{
    public class DirtyStyle : Style
    {
        #region 公開プロパティ

        public string Name { get; set; } = string.Empty;

        #endregion

        #region public:

        public DirtyStyle(Style style) : base(style) { }

        public DirtyStyle(string styleName)
        {
            Name = styleName;
        }

        #endregion
    }
}
