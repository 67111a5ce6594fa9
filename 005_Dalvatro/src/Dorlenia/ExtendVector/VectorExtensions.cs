using UnityEngine;

namespace Dorlenia.ExtendVector
{
    public static class VectorExtensions
    {
        public static bool Approximately(this Vector3 vector, Vector3 other)
        {
            return VectorUtility.Approximately(vector, other);
        }

        /// <summary>
        /// Component-wise reciprocal, e.g. to undo a scale.
        /// </summary>
        public static Vector3 Invert(this Vector3 vector)
        {
            // A zero component gives an infinite result, not an exception.
            return new Vector3(1f / vector.x, 1f / vector.y, 1f / vector.z);
        }
    }
}
