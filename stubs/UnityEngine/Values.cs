// Stand-in for the Unity engine (UnityEngine), not Unity itself: its value types, for the members that Choozy calls.
// Every rotation in the game turns about z, and Quaternion here holds only that angle.
using System;

#pragma warning disable CS0660, CS0661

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

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static bool operator ==(Vector2 a, Vector2 b) => (Vector3)a == (Vector3)b;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    }

    /// <summary>
    /// A turn about z, kept as its angle in degrees.
    /// </summary>
    public struct Quaternion
    {
        internal float angle;

        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// In this stub x and y are always 0, and z is wrapped into 0 to 360. For example, an angle
        /// of -90 gives 270.
        /// </summary>
        public Vector3 eulerAngles => new Vector3(0f, 0f, (angle % 360f + 360f) % 360f);

        /// <summary>
        /// Euler ignores x and y and keeps only z as the angle, unlike Unity, which builds a full
        /// three-axis rotation from all three.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { angle = z };
        public static Quaternion Inverse(Quaternion q) => Euler(0f, 0f, -q.angle);
        public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(0f, 0f, a.angle + b.angle);

        /// <summary>
        /// The vector is turned about z only, so z is left unchanged, while Unity's rotation can
        /// turn it about any axis.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float c = (float)Math.Cos(q.angle * Math.PI / 180), s = (float)Math.Sin(q.angle * Math.PI / 180);
            return new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
        }

        public static bool operator ==(Quaternion a, Quaternion b) => Mathf.Abs(Mathf.DeltaAngle(a.angle, b.angle)) < 1e-3f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        /// <summary>
        /// True when the point lies inside the box or on its faces.
        /// </summary>
        public bool Contains(Vector3 p) => Mathf.Abs(p.x - center.x) <= size.x / 2 && Mathf.Abs(p.y - center.y) <= size.y / 2 && Mathf.Abs(p.z - center.z) <= size.z / 2;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Clamp01(float t) => Math.Clamp(t, 0f, 1f);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        // Halves round to even, as in Unity.
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float DeltaAngle(float current, float target) => ((target - current) % 360f + 540f) % 360f - 180f;
    }

    public static class Random
    {
        internal static System.Random source = new System.Random();

        /// <summary>
        /// A whole number from min up to but not including max.
        /// </summary>
        public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);
    }

    public enum Space
    {
        World,
        Self
    }
}
