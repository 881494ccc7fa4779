/*
 * Holds a pair of integer X and Y coordinates, hidden from COM and marked serializable.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    [ComVisible(false)]
    [System.Serializable]
    public struct POINT
    {
        public int X;
        public int Y;
        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
