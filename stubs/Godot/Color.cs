// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game
// stand-in use, written from the mod's calls. Colours really parse and compare; vector maths is real.
using System.Globalization;

namespace Godot;

public struct Color : IEquatable<Color>
{
    public float R, G, B, A;

    public Color(float r, float g, float b, float a = 1f) => (R, G, B, A) = (r, g, b, a);

    /// <summary>Parses "rrggbb" or "rrggbbaa", with or without a leading '#'.</summary>
    public Color(string code)
    {
        var hex = code.Trim().TrimStart('#');
        // Only six or eight hex digits are accepted here. Godot's Color(string) also takes three-
        // and four-digit codes and named colours such as "red".
        if (hex.Length is not (6 or 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            throw new ArgumentException($"Invalid color code: \"{code}\".", nameof(code));
        if (hex.Length == 6) value = value << 8 | 0xff;
        (R, G, B, A) = ((value >> 24) / 255f, (value >> 16 & 0xff) / 255f, (value >> 8 & 0xff) / 255f, (value & 0xff) / 255f);
    }

    public static Color FromHtml(string rgba) => new(rgba);

    /// <summary>Lower-case hex without '#'.</summary>
    public readonly string ToHtml(bool includeAlpha = true) =>
        Hex(R) + Hex(G) + Hex(B) + (includeAlpha ? Hex(A) : "");

    private static string Hex(float v) => ((int)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f)).ToString("x2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Colours are compared by their rounded 8-bit hex form, so colours differing by less than
    /// 1/255 count as equal. Godot compares the float components exactly.
    /// </summary>
    public readonly bool Equals(Color other) => ToHtml() == other.ToHtml();
    public override readonly bool Equals(object? obj) => obj is Color other && Equals(other);
    public override readonly int GetHashCode() => ToHtml().GetHashCode();
    public static bool operator ==(Color left, Color right) => left.Equals(right);
    public static bool operator !=(Color left, Color right) => !left.Equals(right);
    public override readonly string ToString() => "#" + ToHtml();
}

public static class Colors
{
    public static Color White => new(1f, 1f, 1f);
}

public struct Vector2(float x, float y)
{
    public float X = x, Y = y;

    public static Vector2 Zero => new(0f, 0f);
    public static Vector2 One => new(1f, 1f);

    public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
    public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);
    public override readonly string ToString() => $"({X}, {Y})";
}

public readonly struct Rect2(Vector2 position, Vector2 size)
{
    public Vector2 Position { get; } = position;
    public Vector2 Size { get; } = size;
}

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}
