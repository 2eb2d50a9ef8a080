using Xunit;

namespace Engine.Tests;

public sealed class RenderingTests : TestGame
{
    [Fact]
    public void FrameSendsCameraFirstThenSprites()
    {
        var entity = new Plain();
        entity.Transform.Position = new Vector2(100, 50);
        entity.AddComponent<SpriteRenderer>().TexturePath = "hero.png";
        entity.AddComponent<BoxCollider2D>();
        Scene.Spawn(entity);

        var lines = RunFrames();

        Assert.Equal(["camera 0 0 1 1280 720", "sprite 68 18 64 64 \"hero.png\" \"\" \"\""], lines);
    }
}
