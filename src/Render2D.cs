namespace Engine;

public static class Render2D
{
    public static void DrawRectangle(float x, float y, float width, float height, Color color)
    {
        EngineRuntimeBridge.EmitRectangle(x, y, width, height, color);
    }
}

public sealed class SpriteRenderer : Component
{
    private string _atlas = "";
    private string _sprite = "";

    public string TexturePath { get; set; } = "";
    public Vector2 Size { get; set; } = new(64f, 64f);

    /// <summary>
    /// Keeps both names; the host renderer resolves the sprite inside the atlas.
    /// </summary>
    public void SetAtlasSprite(string atlas, string sprite)
    {
        _atlas = atlas;
        _sprite = sprite;
    }

    /// <summary>
    /// Sends a box of Size times Scale centred on the entity; no texture is loaded here.
    /// </summary>
    internal void Render()
    {
        var width = Size.X * Transform.Scale.X;
        var height = Size.Y * Transform.Scale.Y;
        EngineRuntimeBridge.EmitSprite(Transform.Position.X - width / 2f, Transform.Position.Y - height / 2f, width, height, TexturePath, _atlas, _sprite);
    }
}

public sealed class TextRenderer : Component
{
    public string Text { get; set; } = "";

    internal void Render() => EngineRuntimeBridge.EmitText(Transform.Position.X, Transform.Position.Y, Text);
}

/// <summary>
/// Queued rectangle outlines, sent only while Enabled; the queue empties every frame either way.
/// </summary>
public static class DebugDraw
{
    private static readonly List<(float X, float Y, float Width, float Height, Color Color)> Rectangles = [];

    public static bool Enabled { get; set; }

    public static void DrawRectangle(float x, float y, float width, float height, Color color) => Rectangles.Add((x, y, width, height, color));

    internal static void Render()
    {
        if (Enabled)
        {
            foreach (var (x, y, width, height, color) in Rectangles) EngineRuntimeBridge.EmitOutline(x, y, width, height, color);
        }
        Rectangles.Clear();
    }
}
