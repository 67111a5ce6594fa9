/*
 * Property contract for an element placed in 2D: position and size as Vector2, colors held as
 * strings, and settings for text, border and image.
 */
using UnityEngine;

namespace Dalvatro
{
    public interface Position2DInterface
    {
        Vector2 position { get; set; }

        Vector2 size { get; set; }

        string backgroundColor { get; set; }

        string text { get; set; }

        string textColor { get; set; }

        float textSize { get; set; }

        bool border { get; set; }

        string borderColor { get; set; }

        string image { get; set; }
    }
}
