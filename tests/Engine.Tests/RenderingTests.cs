/*
 * Runs single frames and checks the bridge output: a camera line first, then renderer lines, with
 * debug outlines and the fade added last only when enabled.
 */
using Xunit;

namespace Engine.Tests;

public sealed class RenderingTests : TestGame
{
    [Fact]
    public void FrameSendsCameraFirstThenSprites()
    {
        var entity = Spawn(100, 50);
        entity.Transform.Scale = new Vector2(2, 1);
        entity.AddComponent<SpriteRenderer>().TexturePath = "hero.png";
        entity.AddComponent<BoxCollider2D>();

        var lines = RunFrames();

        // A width of 128 at scale 2 implies a 64-pixel base, and centring on (100, 50) gives 36 =
        // 100 - 64 and 18 = 50 - 32.
        Assert.Equal(["camera 0 0 1 1280 720", "sprite 36 18 128 64 \"hero.png\" \"\" \"\""], lines);
    }

    [Fact]
    public void DebugOutlinesAndTheFadeAreDrawnOnTopOnlyWhenOn()
    {
        var label = Spawn(5, 6);
        label.AddComponent<TextRenderer>().Text = "Score: \"1\"";
        label.AddComponent<BoxCollider2D>().Size = new Vector2(10, 20);
        label.AddComponent<SpriteRenderer>().Enabled = false;
        DebugDraw.DrawRectangle(1, 2, 3, 4, new Color(255, 0, 0));
        Camera.Main.Position = new Vector2(-7, 8);
        Assert.Equal(["camera -7 8 1 1280 720", "text 5 6 \"Score: \\\"1\\\"\""], RunFrames());

        DebugDraw.Enabled = true;
        DebugDraw.DrawRectangle(1, 2, 3, 4, new Color(255, 0, 0, 128));
        Camera.Main.FadeAlpha = .5f;
        // The 10x20 collider at (5, 6) is outlined from its centre, so 0 = 5 - 5 and -4 = 6 - 10,
        // and a fade of 0.5 becomes alpha 127.
        Assert.Equal([
            "camera -7 8 1 1280 720", "text 5 6 \"Score: \\\"1\\\"\"", "outline 0 -4 10 20 0 255 0 255",
            "outline 1 2 3 4 255 0 0 128", "screenrect 0 0 1280 720 0 0 0 127"], RunFrames());
        Assert.Equal(["rect 1.5 2 3 4 9 8 7 255"], Capture(() => Render2D.DrawRectangle(1.5f, 2, 3, 4, new Color(9, 8, 7))));
    }
}
