using UnityEngine;

namespace Dorlenia
{
    public static class VectorUtility
    {
        public static bool Approximately(Vector3 a, Vector3 b)
        {
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
        }

        /// <summary>
        /// Where the value's projection falls on the segment from a to b: 0 at a, 1 at b, clamped.
        /// </summary>
        public static float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
        {
            Vector3 ab = b - a;
            float length = Vector3.Dot(ab, ab);
            return length > 0f ? Mathf.Clamp01(Vector3.Dot(value - a, ab) / length) : 0f;
        }

        public static Vector3 GetClosestPointOnLineByPointDirection(Vector3 point, Vector3 linePoint, Vector3 lineDirection)
        {
            return linePoint + Vector3.Project(point - linePoint, lineDirection);
        }
    }
}
