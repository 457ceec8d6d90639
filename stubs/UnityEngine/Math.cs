// Stand-in for Unity's UnityEngine math types: a plain replacement so the scripts build and run without Unity.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A zero vector gives NaN here, where Unity returns the zero vector for a vector too small
        /// to normalize.
        /// </summary>
        public Vector3 normalized
        {
            get { return this * (1f / MathF.Sqrt(x * x + y * y + z * z)); }
        }

        public static Vector3 Normalize(Vector3 v) { return v.normalized; }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public static readonly Vector4 zero = new Vector4(0, 0, 0, 0);
        public static readonly Vector4 one = new Vector4(1, 1, 1, 1);

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static float Dot(Vector4 a, Vector4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
        public static Vector4 Min(Vector4 a, Vector4 b) { return new Vector4(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z), MathF.Min(a.w, b.w)); }
        public static Vector4 Max(Vector4 a, Vector4 b) { return new Vector4(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z), MathF.Max(a.w, b.w)); }
        public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static readonly Color black = new Color(0, 0, 0);
        public static readonly Color red = new Color(1, 0, 0);
        public static readonly Color green = new Color(0, 1, 0);

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Channels 0 to 3 are r, g, b, a.
        /// </summary>
        public float this[int channel]
        {
            // Any channel other than 0, 1 or 2 reads and writes a here, where Unity throws for an
            // index outside 0 to 3.
            get { return channel == 0 ? r : channel == 1 ? g : channel == 2 ? b : a; }
            set
            {
                if(channel == 0) r = value;
                else if(channel == 1) g = value;
                else if(channel == 2) b = value;
                else a = value;
            }
        }

        public static Color operator +(Color c, Color d) { return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a); }
        public static Color operator *(Color c, float f) { return new Color(c.r * f, c.g * f, c.b * f, c.a * f); }
        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
        public static float Asin(float f) { return MathF.Asin(f); }
        public static float Min(float a, float b) { return MathF.Min(a, b); }

        // 0..255 shuffled, twice over so that perm[perm[x] + y] needs no wrap
        private static readonly int[] perm = Shuffled();

        private static int[] Shuffled()
        {
            System.Random r = new System.Random(0);
            int[] p = Enumerable.Range(0, 256).OrderBy(i => r.Next()).ToArray();
            return p.Concat(p).ToArray();
        }

        /// <summary>
        /// 2-D gradient noise in 0..1: unit gradients picked by hashing the lattice corners,
        /// blended with the quintic fade. It is 0.5 on every integer lattice point.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
            float fx = x - xi, fy = y - yi;
            float u = fx * fx * fx * (fx * (fx * 6 - 15) + 10);
            float v = fy * fy * fy * (fy * (fy * 6 - 15) + 10);
            float n0 = Lerp(Corner(xi, yi, fx, fy), Corner(xi + 1, yi, fx - 1, fy), u);
            float n1 = Lerp(Corner(xi, yi + 1, fx, fy - 1), Corner(xi + 1, yi + 1, fx - 1, fy - 1), u);
            // The result is clamped to 0..1, while Unity's PerlinNoise may return values slightly
            // below 0 or above 1.
            return Math.Clamp(0.5f + Lerp(n0, n1, v) * MathF.Sqrt(0.5f), 0f, 1f);
        }

        private static float Corner(int xi, int yi, float dx, float dy)
        {
            float angle = perm[perm[xi & 255] + (yi & 255)] * (2 * PI / 256);
            return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
        }

        private static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextSingle is below 1, so max is never returned, unlike Unity's float Range, which
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (max - min) * random.NextSingle(); }

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public class RangeAttribute : Attribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public class TextAreaAttribute : Attribute
    {
        public readonly int minLines, maxLines;

        public TextAreaAttribute(int minLines, int maxLines)
        {
            this.minLines = minLines;
            this.maxLines = maxLines;
        }
    }
}
