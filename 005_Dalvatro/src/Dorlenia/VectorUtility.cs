using UnityEngine;

namespace Dorlenia
{
    public static class VectorUtility
    {
        /// <summary>
        /// Each component clamped to [min, max].
        /// </summary>
        public static Vector2 Clamp(this Vector2 v, float min, float max)
        {
            return new Vector2(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max));
        }

        /// <summary>
        /// The part of the rotation that turns around the axis (the twist of a swing-twist decomposition).
        /// </summary>
        public static Quaternion DecomposeOnAxis(this Quaternion rotation, Vector3 axis)
        {
            Vector3 projected = Vector3.Project(new Vector3(rotation.x, rotation.y, rotation.z), axis.normalized);
            return new Quaternion(projected.x, projected.y, projected.z, rotation.w).normalized;
        }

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
