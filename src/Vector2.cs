namespace Engine;

/// <summary>
/// A 2D vector with settable components, so System.Text.Json reads and writes it as {"X": 1, "Y": 2}.
/// </summary>
public record struct Vector2(float X, float Y)
{
    public static Vector2 Zero => new(0f, 0f);

    public readonly float Length() => MathF.Sqrt(X * X + Y * Y);

    /// <summary>
    /// The zero vector stays zero instead of dividing by a zero length.
    /// </summary>
    public readonly Vector2 Normalized()
    {
        var length = Length();
        return length > 0f ? this / length : Zero;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 vector, float scalar) => new(vector.X * scalar, vector.Y * scalar);
    public static Vector2 operator /(Vector2 vector, float scalar) => new(vector.X / scalar, vector.Y / scalar);
}

public readonly record struct Color(byte R, byte G, byte B, byte A = 255);

/// <summary>
/// An axis-aligned box. Boxes that only touch do not intersect, as Physics2D treats an overlap of
/// zero as none.
/// </summary>
public readonly record struct Bounds2D(Vector2 Min, Vector2 Max)
{
    public Vector2 Center => (Min + Max) * .5f;

    public bool Intersects(Bounds2D other) =>
        Min.X < other.Max.X && other.Min.X < Max.X && Min.Y < other.Max.Y && other.Min.Y < Max.Y;
}
