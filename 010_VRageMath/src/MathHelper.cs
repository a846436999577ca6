/*
 * Float constants and small scalar helpers for clamping, interpolation, min and max, angle
 * wrapping and near-zero tests, used across the colour and geometry types.
 */
using System;

namespace VRageMath
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float EPSILON = 1e-5f;

        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }

        /// <summary>
        /// min is tested first, so if min exceeds max, low values return min and high values return
        /// max.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }

        /// <summary>
        /// amount is not clamped: 2 extrapolates past value2, and -1 goes before value1.
        /// </summary>
        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
        public static double Lerp(double value1, double value2, double amount) { return value1 + (value2 - value1) * amount; }

        public static float Max(float a, float b) { return a > b ? a : b; }
        public static double Max(double a, double b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }

        /// <summary>Maps the angle into [-Pi, Pi].</summary>
        public static float WrapAngle(float angle)
        {
            // IEEERemainder folds the angle by the nearest multiple of 2π. Example: 3π/2 becomes
            // -π/2.
            angle = (float)Math.IEEERemainder(angle, TwoPi);
            // These branches fold back anything rounding leaves outside the range. An exact -Pi
            // becomes Pi, so the result lies in (-Pi, Pi].
            if (angle <= -Pi) angle += TwoPi;
            else if (angle > Pi) angle -= TwoPi;
            return angle;
        }

        /// <summary>
        /// Both bounds are strict, so a value exactly equal to epsilon is not zero.
        /// </summary>
        public static bool IsZero(double value, float epsilon = EPSILON) { return value > -epsilon && value < epsilon; }
        public static bool IsZero(Vector3D value, float epsilon = EPSILON) { return IsZero(value.X, epsilon) && IsZero(value.Y, epsilon) && IsZero(value.Z, epsilon); }
    }
}
