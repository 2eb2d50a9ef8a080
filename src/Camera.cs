namespace Engine;

public sealed class Camera
{
    public static Camera Main { get; } = new();

    public Vector2 Position { get; set; } = Vector2.Zero;
    /// <summary>
    /// What the scene is drawn from: the position itself, as the camera neither follows nor shakes.
    /// </summary>
    public Vector2 RenderPosition => Position;
    public float Zoom { get; set; } = 1f;
    public Vector2 ViewportSize { get; set; } = new(1280f, 720f);
    public float FadeAlpha { get; set; }

    internal void Reset()
    {
        Position = Vector2.Zero;
        Zoom = 1f;
        ViewportSize = new Vector2(1280f, 720f);
        FadeAlpha = 0f;
    }
}
