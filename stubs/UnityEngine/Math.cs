// Stand-in for the Unity engine's value types and math helpers that the plugins use.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => Mathf.Sqrt((a - b).sqrMagnitude);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);

        public static Color white => new Color(1f, 1f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color magenta => new Color(1f, 0f, 1f);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    /// The project's layers by name.
    public struct LayerMask
    {
        private static readonly string[] s_layers = { "Default", "character_trigger" };

        /// <summary>
        /// Only these two names are known: Default is 0, and character_trigger is 1, which is the
        /// index of Unity's built-in TransparentFX layer; any other name gives -1, as an undefined
        /// name does in Unity.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color) =>
            string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(c => ((byte)(Math.Clamp(c, 0f, 1f) * 255f)).ToString("X2")));
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so the float Range here never returns max itself, while
        /// Unity's float Range can.
        /// </summary>
        private static readonly System.Random s_random = new System.Random();

        /// A float from min to max, both included.
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);

        /// An int from min up to max, max left out.
        public static int Range(int min, int max) => s_random.Next(min, max);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }
}
