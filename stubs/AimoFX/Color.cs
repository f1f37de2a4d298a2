// Stand-in for the device engine library AimoFX, which can't be had here: its colour type, with
// the HSV conversions and blending that the effect calls.
using System;

namespace AimoFX
{
    /// <summary>
    /// An RGBA colour; every component is kept within 0..1.
    /// </summary>
    public class Color
    {
        private float r, g, b, a;

        public float R { get { return r; } set { r = Clamp(value); } }
        public float G { get { return g; } set { g = Clamp(value); } }
        public float B { get { return b; } set { b = Clamp(value); } }
        public float A { get { return a; } set { a = Clamp(value); } }

        /// <summary>
        /// Components in 0..255.
        /// </summary>
        public Color(int r, int g, int b, int a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        /// <summary>
        /// Components in 0..1.
        /// </summary>
        public Color(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public Color(Color other)
            : this(other.R, other.G, other.B, other.A)
        {
        }

        /// <summary>
        /// Hue, saturation and value, all in 0..1.
        /// </summary>
        public static void RGB2HSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.R, Math.Max(c.G, c.B));
            float delta = max - Math.Min(c.R, Math.Min(c.G, c.B));
            v = max;
            s = max > 0f ? delta / max : 0f;
            if (delta <= 0f)
                h = 0f;
            else if (max == c.R)
                h = (c.G - c.B) / delta / 6f;
            else if (max == c.G)
                h = ((c.B - c.R) / delta + 2f) / 6f;
            else
                h = ((c.R - c.G) / delta + 4f) / 6f;
            if (h < 0f)
                h += 1f;
        }

        /// <summary>
        /// The hue wraps round the 0..1 wheel, so 1.05 is 0.05. Alpha is 1.
        /// </summary>
        public static Color FromHSV(float h, float s, float v)
        {
            h = (float)(h - Math.Floor(h)) * 6f;
            int sector = (int)h % 6;
            float f = h - (int)h;
            float p = v * (1f - s);
            float q = v * (1f - f * s);
            float t = v * (1f - (1f - f) * s);
            switch (sector)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }

        /// <summary>
        /// Each colour weighted by its own alpha; the result's alpha is the sum of both, capped at 1.
        /// </summary>
        public static Color BlendByAlpha(Color a, Color b)
        {
            float sum = a.A + b.A;
            float divisor = sum > 0f ? sum : 1f;
            return new Color((a.R * a.A + b.R * b.A) / divisor,
                             (a.G * a.A + b.G * b.A) / divisor,
                             (a.B * a.A + b.B * b.A) / divisor,
                             sum);
        }

        /// <summary>
        /// Raises the saturation to at least the given one; a brightness above 0 multiplies the value
        /// by twice the brightness, so 0.5 keeps it. Alpha is kept.
        /// </summary>
        public Color Saturate(float saturation, float brightness = 0f)
        {
            float h, s, v;
            RGB2HSV(this, out h, out s, out v);
            if (brightness > 0f)
                v *= 2f * brightness;
            var result = FromHSV(h, Clamp(Math.Max(s, saturation)), Clamp(v));
            result.A = this.A;
            return result;
        }

        private static float Clamp(float value)
        {
            return Math.Max(0f, Math.Min(1f, value));
        }
    }

    public static class ColorEx
    {
        public static void ToHSV(Color c, out float h, out float s, out float v)
        {
            Color.RGB2HSV(c, out h, out s, out v);
        }
    }
}
