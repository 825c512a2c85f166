/*
 * Stand-in for the engine's value types (UnityEngine): vectors, colours, rectangles and the few
 * maths helpers that the plug-in calls.
 */
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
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

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    /// <summary>
    /// A vector shorter than about 1e-5 is scaled up to unit length here, unlike Unity, whose
    /// normalized gives the zero vector below that length; only an exact zero vector comes back
    /// unchanged.
    /// </summary>
    public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : this;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    // In degrees, 0 to 180.
    public static float Angle(Vector3 from, Vector3 to)
    {
        var lengths = from.magnitude * to.magnitude;
        if (lengths <= 0f) return 0f;
        return (float)Math.Acos(Math.Max(-1f, Math.Min(1f, Dot(from, to) / lengths))) * Mathf.Rad2Deg;
    }
}

public struct Vector4
{
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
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

public static class Mathf
{
    public const float Rad2Deg = (float)(180.0 / Math.PI);

    public static int Min(int a, int b) => Math.Min(a, b);

    public static float Atan(float f) => (float)Math.Atan(f);

    public static float MoveTowards(float current, float target, float maxDelta)
    {
        if (Math.Abs(target - current) <= maxDelta) return target;
        return current + Math.Sign(target - current) * maxDelta;
    }
}

public static class ColorUtility
{
    public static string ToHtmlStringRGB(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";

    private static int Byte(float channel) => (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
}
