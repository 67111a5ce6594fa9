using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    public static class MathUtility
    {
        /// <summary>
        /// Wraps the angle (degrees) to (-180, 180], then clamps it.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            return Mathf.Clamp(NormalizeAngle(angle), min, max);
        }

        /// <summary>
        /// The same angle in degrees within (-180, 180].
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
                angle -= 360f;
            else if (angle <= -180f)
                angle += 360f;
            return angle;
        }

        /// <summary>
        /// Snaps an angle in radians to the nearest of the snap positions (degrees) within the
        /// tolerance (degrees); otherwise returns it unchanged.
        /// </summary>
        public static float SnapAngleRad(float angle, List<float> snapPositions, float tolerance)
        {
            float degrees = angle * Mathf.Rad2Deg;
            foreach (float snap in snapPositions)
            {
                if (Mathf.Abs(Mathf.DeltaAngle(degrees, snap)) <= tolerance)
                    return snap * Mathf.Deg2Rad;
            }
            return angle;
        }

        public static bool IsInteger(float value)
        {
            return Mathf.Approximately(value, Mathf.Round(value));
        }

        /// <summary>
        /// Decimal digits of the value as written, e.g. 0.25 gives 2 and 5 gives 0.
        /// </summary>
        public static int CountDecimalDigits(float value)
        {
            decimal d = (decimal)value;
            int count = 0;
            while (d != decimal.Truncate(d))
            {
                d *= 10;
                ++count;
            }
            return count;
        }
    }
}
