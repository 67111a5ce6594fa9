/*
 * Debug line helpers built on Debug.DrawLine, each drawn for a duration of 0 and without depth
 * testing. One draws three colored axis lines across a bounds. The other draws a line from a
 * parent-local point along a rotated X axis.
 */
using UnityEngine;

namespace Dorlenia.UI
{
    public class DebugDraw
    {
        public static void DrawExtents( Transform parent, Bounds b )
        {
            // The bounds center is offset by parent.position only; the parent's rotation and scale
            // are not applied.
            Vector3 center = b.center + parent.position;
            Debug.DrawLine( center + new Vector3( -b.extents.x, 0, 0 ), center + new Vector3( b.extents.x, 0, 0 ), new Color( 1, 0, 0, 0.3f ), 0, false );
            Debug.DrawLine( center + new Vector3( 0, -b.extents.y, 0 ), center + new Vector3( 0, b.extents.y, 0 ), new Color( 0, 1, 0, 0.3f ), 0, false );
            Debug.DrawLine( center + new Vector3( 0, 0, -b.extents.z ), center + new Vector3( 0, 0, b.extents.z ), new Color( 0, 0, 1, 0.3f ), 0, false );
        }

        public static void DrawVector( Transform parent, Vector3 pos, Quaternion dir, float lenght, Color color )
        {
            Vector3 start = parent.position + parent.TransformVector( pos );
            Matrix4x4 transform = Matrix4x4.TRS( Vector3.zero, dir, parent.localScale );
            // The length vector along X is rotated by dir, scaled by parent.localScale, and then
            // passed through parent.TransformVector.
            Vector3 end = start + parent.TransformVector( transform.MultiplyVector( new Vector3( lenght, 0, 0 ) ) );
            Debug.DrawLine( start, end, color, 0, false );
        }
    }
}
