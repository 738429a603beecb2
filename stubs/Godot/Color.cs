// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game stand-in use.
// Nothing renders or plays. Written from the mod's calls; Color really parses and compares values.

using System.Globalization;

namespace Godot;

/// <summary>An RGBA colour with float components in 0..1.</summary>
public struct Color : IEquatable<Color>
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary>Parses an HTML hex code: "rrggbb" or "rrggbbaa", with or without a leading '#', any case.</summary>
    /// <exception cref="ArgumentException">The code is not 6 or 8 hex digits.</exception>
    public Color(string code)
    {
        if (!TryParseHtml(code, out var c))
        {
            throw new ArgumentException($"Invalid color code: \"{code}\" (expected \"#rrggbb\" or \"#rrggbbaa\").", nameof(code));
        }

        this = c;
    }

    /// <summary>Same as <c>new Color(rgba)</c>.</summary>
    public static Color FromHtml(string rgba) => new(rgba);

    /// <summary>True when <paramref name="color"/> is 6 or 8 hex digits, optionally prefixed with '#'.</summary>
    public static bool HtmlIsValid(string color) => TryParseHtml(color, out _);

    /// <summary>Lowercase hex without '#': "rrggbbaa", or "rrggbb" when <paramref name="includeAlpha"/> is false.</summary>
    public readonly string ToHtml(bool includeAlpha = true)
    {
        var s = ToHex(R) + ToHex(G) + ToHex(B);
        return includeAlpha ? s + ToHex(A) : s;
    }

    /// <summary>Linear interpolation of every component towards <paramref name="to"/>.</summary>
    public readonly Color Lerp(Color to, float weight) => new(
        R + (to.R - R) * weight,
        G + (to.G - G) * weight,
        B + (to.B - B) * weight,
        A + (to.A - A) * weight);

    public readonly bool Equals(Color other) =>
        R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);

    public override readonly bool Equals(object? obj) => obj is Color other && Equals(other);

    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);

    public static bool operator ==(Color left, Color right) => left.Equals(right);

    public static bool operator !=(Color left, Color right) => !left.Equals(right);

    /// <summary>"(r, g, b, a)" with up to 3 decimals.</summary>
    public override readonly string ToString() => $"({F(R)}, {F(G)}, {F(B)}, {F(A)})";

    private static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    private static string ToHex(float v)
    {
        var b = (int)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);
        return b.ToString("x2", CultureInfo.InvariantCulture);
    }

    private static bool TryParseHtml(string? code, out Color color)
    {
        color = default;
        if (code is null)
        {
            return false;
        }

        var s = code.AsSpan().Trim();
        if (s.StartsWith("#"))
        {
            s = s[1..];
        }

        if (s.Length != 6 && s.Length != 8)
        {
            return false;
        }

        Span<float> parts = stackalloc float[4];
        parts[3] = 1f;
        for (var i = 0; i < s.Length / 2; i++)
        {
            if (!byte.TryParse(s.Slice(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var b))
            {
                return false;
            }

            parts[i] = b / 255f;
        }

        color = new Color(parts[0], parts[1], parts[2], parts[3]);
        return true;
    }
}

/// <summary>Named colours.</summary>
public static class Colors
{
    public static Color White => new(1f, 1f, 1f, 1f);
    public static Color Black => new(0f, 0f, 0f, 1f);
    public static Color Transparent => new(1f, 1f, 1f, 0f);
}
