/*
 * Extension methods that step cyclically through an enum's declared values and that test, set or
 * clear flag bits by converting both operands to int.
 */
using System;

namespace Dorlenia
{
    public static class EnumExtensions
    {
        public static T Next<T>(this T src) where T : Enum
        {
            // GetValues returns the values sorted by their underlying number, so for enum { A, B,
            // C } C.Next() wraps to A and A.Prev() wraps to C.
            T[] vals = (T[])Enum.GetValues(src.GetType());
            int idx = Array.IndexOf(vals, src) + 1;

            if (idx >= vals.Length) return vals[0];
            else return vals[idx];
        }

        public static T Prev<T>(this T src) where T : Enum
        {
            T[] vals = (T[])Enum.GetValues(src.GetType());
            int idx = Array.IndexOf(vals, src) - 1;

            if (idx < 0) return vals[vals.Length-1] ;
            else return vals[idx];
        }

        // this one in particular helps with FlagAttribute fields
        public static bool HasFlag<T>(this T mask, T flag) where T : Enum
        {
            int mask2 = System.Convert.ToInt32(mask);
            int flag2 = System.Convert.ToInt32(flag);

            // True when any bit is shared, not only when all of flag's bits are set: mask 0b0101
            // with flag 0b0110 gives true, and a zero flag always gives false.
            return (mask2 & flag2) != 0;
        }

        // this one in particular helps with FlagAttribute fields
        public static T AddFlag<T>(this T mask, T flag) where T : Enum
        {
            int mask2 = System.Convert.ToInt32(mask);
            int flag2 = System.Convert.ToInt32(flag);

            return (T)Enum.ToObject(typeof(T), mask2|flag2);
        }

        // this one in particular helps with FlagAttribute fields
        public static T RemoveFlag<T>(this T mask, T flag) where T : Enum
        {
            int mask2 = System.Convert.ToInt32(mask);
            int flag2 = System.Convert.ToInt32(flag);

            return (T)Enum.ToObject(typeof(T), mask2 & ~flag2);
        }
    }
}
