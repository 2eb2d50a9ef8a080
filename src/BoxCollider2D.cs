namespace Engine;

public enum CollisionLayer
{
    Default,
    Player,
    Wall,
    Enemy,
    Trigger
}

public sealed class BoxCollider2D : Component
{
    public Vector2 Size { get; set; } = new(64f, 64f);
    public Vector2 Offset { get; set; } = Vector2.Zero;
    public bool IsTrigger { get; set; }
    public CollisionLayer Layer { get; set; }

    /// <summary>
    /// A collider without a Rigidbody2D, or on a static body, never moves.
    /// </summary>
    public bool IsStatic => Entity?.GetComponent<Rigidbody2D>() is not { } body || body.IsStatic;

    /// <summary>
    /// Centred on Position + Offset; the size is scaled by the transform, the offset is not.
    /// </summary>
    public Bounds2D Bounds
    {
        get
        {
            var center = Transform.Position + Offset;
            var half = new Vector2(Size.X * Transform.Scale.X, Size.Y * Transform.Scale.Y) * .5f;
            return new Bounds2D(center - half, center + half);
        }
    }

    internal void Emit()
    {
        if (!DebugDraw.Enabled) return;
        var bounds = Bounds;
        EngineRuntimeBridge.EmitOutline(bounds.Min.X, bounds.Min.Y, bounds.Max.X - bounds.Min.X, bounds.Max.Y - bounds.Min.Y, new Color(0, 255, 0));
    }
}
