/*
 * Nine anchors in a three-by-three grid, listed row by row; TOP_LEFT is 0 and the default.
 */
using System;

namespace Dalvatro
{
    [Serializable]
    public enum Align2D
    {
        TOP_LEFT,
        TOP_CENTER,
        TOP_RIGHT,
        CENTER_LEFT,
        CENTER_CENTER,
        CENTER_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT
    }
}
