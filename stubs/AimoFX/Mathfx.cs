// Stand-in for the device engine library AimoFX, which can't be had here: its interpolation and
// distance helpers.
using System;
using System.Windows;

namespace AimoFX
{
    public static class Mathfx
    {
        public static float Lerp(float start, float end, float value)
        {
            return start + (end - start) * value;
        }

        /// <summary>
        /// Eases in and out: value²(3 − 2·value).
        /// </summary>
        public static float Hermite(float start, float end, float value)
        {
            return Lerp(start, end, value * value * (3f - 2f * value));
        }

        public static Vector Hermite(Vector start, Vector end, float value)
        {
            return new Vector(Hermite((float)start.X, (float)end.X, value), Hermite((float)start.Y, (float)end.Y, value));
        }

        /// <summary>
        /// Eases out: sin(value·π/2).
        /// </summary>
        public static float Sinerp(float start, float end, float value)
        {
            return Lerp(start, end, (float)Math.Sin(value * Math.PI / 2));
        }

        /// <summary>
        /// Eases in: 1 − cos(value·π/2).
        /// </summary>
        public static float Coserp(float start, float end, float value)
        {
            return Lerp(start, end, 1f - (float)Math.Cos(value * Math.PI / 2));
        }

        /// <summary>
        /// sin(value·π/2)².
        /// </summary>
        public static float SinerpPow(float start, float end, float value)
        {
            float sin = (float)Math.Sin(value * Math.PI / 2);
            return Lerp(start, end, sin * sin);
        }
    }

    public static class Ex
    {
        public static double DistanceTo(Point a, Point b)
        {
            return (b - a).Length;
        }
    }
}
