/*
 * Carries one control parameter's state as WPF Control properties: a relative tick position, a
 * view height, a selection flag, and an integer value with its minimum and maximum bounds.
 */
using System.Windows.Controls;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ControlParameter : Control
    {
        /// <summary>
        /// 相対tick
        /// </summary>
        public VSMRelTick RelPosTick { get; set; }
        /// <summary>
        /// 高さ
        /// </summary>
        public double ViewHeight { get; set; }
        public bool IsSelected { get; set; }
        public int Value { get; set; }    // data
        public int Minimum { get; set; }  // mindata
        public int Maximum { get; set; }  // maxdata
    }
}
