/*
 * Converts millimetres to inches and metres to feet with fixed factors, and formats inch values as
 * a whole number, an optional fraction and an inch mark. The FormatMmToInches overloads convert
 * first and then hand off to the matching FormatInches.
 */
using UnityEngine;

namespace Dorlenia
{
    public static class MeasuresUtility
    {
        static public readonly float INCHES_TO_MM_FACTOR = 25.4f;
        static public readonly float FEET_TO_METER_FACTOR = 0.3048f;
        public static float MmToInches(float mm)
        {
            return mm / INCHES_TO_MM_FACTOR;
        }

        public static float InchesToMm(float inches)
        {
            return inches * INCHES_TO_MM_FACTOR;
        }

        public static float MetersToFeet(float meters)
        {
            return meters / FEET_TO_METER_FACTOR;
        }

        public static float FeetToMeters(float feet)
        {
            return feet * FEET_TO_METER_FACTOR;
        }

        public static string FormatInches(float inches, int denominator = 16, bool powerOf2Reduction = true)
        {
            int intPart = Mathf.FloorToInt(inches);
            float fracPart = inches - intPart;

            string text = intPart.ToString();

            int num = denominator;

            // The fraction is rounded to the nearest 1/denominator, and rounding up to a whole
            // carries into the integer part. With 16, 2.3 gives 5 and so "2 5/16", while 2.97
            // gives 16 and becomes "3", each followed by the inch mark.
            int value = Mathf.RoundToInt(fracPart * num);
            if (value >= num)
            {
                value = 0;
                text = (intPart + 1).ToString();
            }


            // try power of 2 cancellation
            if ((value > 0) & powerOf2Reduction)
            {
                // Halves numerator and denominator while the numerator is even, so 8/16 reduces to
                // 1/2; the value > 0 guard keeps this loop from running forever on 0.
                while ((value & 1) == 0)
                {
                    value >>= 1;
                    num >>= 1;
                }
            }

            if (value > 0)
            {
                text += " " + value + "/" + num;
            }

            text += " \"";
            return text;
        }


        public static string FormatInches(float inches, int[] denominators)
        {
            int intPart = Mathf.FloorToInt(inches);

            float fracPart = inches - intPart;

            string text = intPart.ToString();

            int bestNominator = 0;
            int bestDenominator = 1;
            float bestRest = float.MaxValue;
            foreach (int d in denominators)
            {
                if (d <= 0)
                {
                    Debug.LogError("invalid denominator " + d);
                    continue;
                }

                // Each positive denominator gets its nearest numerator, and the one with the
                // smallest error wins, the earlier one on ties. For 0.3 with {2, 4, 8}, 1/4 (error
                // 0.05) beats 2/8 (equal error) and 1/2 (error 0.2).
                float n = Mathf.Round(fracPart* d);

                // nearest integer
                float rest = Mathf.Abs(fracPart - (n / d));

                if (rest < bestRest)
                {
                    bestNominator = Mathf.CeilToInt(n);
                    bestDenominator = d;
                    bestRest = rest;
                }
            }


            // A best fraction of n/n carries into the integer part. If no denominator was valid,
            // the numerator stays 0 and only the whole number is printed.
            if (bestNominator >= bestDenominator)
            {
                bestNominator = 0;
                text = (intPart + 1).ToString();
            }

            if (bestNominator > 0)
            {
                text += " " + bestNominator + "/" + bestDenominator;
            }

            text += " \"";
            return text;
        }


        public static string FormatMmToInches(float mm, int denominator = 16, bool powerOf2Reduction = true)
        {
            return FormatInches(MmToInches(mm), denominator, powerOf2Reduction);
        }

        public static string FormatMmToInches(float mm, int[] denominators)
        {
            return FormatInches(MmToInches(mm), denominators);
        }
    }
}
