/*
 * Drives Input the way a host does, setting keys and mouse buttons before each frame. It checks
 * held, pressed and released edges, action names that ignore case, an action map loaded from JSON,
 * and the fallback to the default map when a file is bad or missing.
 */
using Xunit;

namespace Engine.Tests;

public sealed class InputTests : TestGame
{
    [Fact]
    public void KeysAndButtonsReportEdgesAcrossFrames()
    {
        // Space is listed twice yet reads as one held key. Attack still counts as held in the next
        // frame when only Space is down.
        Input.SetPressedKeys([(int)KeyCode.Space, (int)KeyCode.Space]);
        Input.SetMouseState(new Vector2(3, 4), [(int)MouseButton.Right]);
        RunFrames();
        Assert.True(Input.IsKeyDown(KeyCode.Space) && Input.IsKeyPressed(KeyCode.Space) && !Input.IsKeyReleased(KeyCode.Space));
        Assert.True(Input.IsMouseButtonDown(MouseButton.Right) && Input.IsMouseButtonPressed(MouseButton.Right));
        Assert.Equal(new Vector2(3, 4), Input.MousePosition);
        Assert.True(Input.GetActionPressed("attack"));

        // Edges compare with the previous frame: Space held again is down but not pressed, and the
        // right button just let go reads as released.
        Input.SetPressedKeys([(int)KeyCode.Space]);
        Input.SetMouseState(Vector2.Zero, []);
        RunFrames();
        Assert.True(Input.IsKeyDown(KeyCode.Space) && !Input.IsKeyPressed(KeyCode.Space));
        Assert.True(Input.IsMouseButtonReleased(MouseButton.Right) && !Input.IsMouseButtonDown(MouseButton.Right));
        Assert.True(Input.GetAction("Attack") && !Input.GetActionPressed("Attack"));

        Input.SetPressedKeys([]);
        RunFrames();
        Assert.True(Input.IsKeyReleased(KeyCode.Space) && !Input.IsKeyDown(KeyCode.Space));
        Assert.True(Input.GetActionReleased("Attack"));
    }

    [Fact]
    public void ActionMapLoadsFromFileAndDrivesAxes()
    {
        // Key names parse ignoring case ("i"), and UpArrow is expected to reach KeyCode.Up. The
        // unknown Nonsense does not stop the map from loading.
        WriteFile("input.json", """
            {"actions": {"North": ["i", "UpArrow", "Nonsense"], "South": ["K"], "West": ["J"], "East": ["L"], "Fire": ["MouseMiddle"]},
             "axes": {"Walk": {"up": "North", "down": "South", "left": "West", "right": "East"}}}
            """);
        Input.LoadActions("input.json");

        Input.SetPressedKeys([(int)KeyCode.Up, (int)KeyCode.L, (int)KeyCode.W]);
        Input.SetMouseState(Vector2.Zero, [(int)MouseButton.Middle]);
        // North and East together give a diagonal normalised to length 1, each part sqrt(0.5),
        // about 0.7071, with up as positive Y.
        var walk = Input.GetAxis2D("walk");
        Assert.Equal(MathF.Sqrt(.5f), walk.X, 5);
        Assert.Equal(MathF.Sqrt(.5f), walk.Y, 5);
        Assert.True(Input.GetAction("fire"));
        // The loaded map replaces the defaults, so MoveUp and Move read nothing even with W held.
        Assert.False(Input.GetAction("MoveUp"));
        Assert.Equal(Vector2.Zero, Input.GetAxis2D("Move"));

        Input.SetPressedKeys([(int)KeyCode.I, (int)KeyCode.K]);
        // The opposite directions North and South cancel to zero.
        Assert.Equal(Vector2.Zero, Input.GetAxis2D("Walk"));
    }

    [Fact]
    public void BadMapsFallBackToTheDefaults()
    {
        WriteFile("broken.json", """{"actions": {"Jump": ["Space"]}, "axes": {"Walk": {"up": "Jump"}}}""");
        // Both broken.json, whose Walk axis names only up, and a missing file leave the default
        // map. In that map Jump is unbound and W gives Move (0, 1).
        foreach (var file in new[] { "broken.json", "missing.json" })
        {
            Input.LoadActions(file);
            Input.SetPressedKeys([(int)KeyCode.W, (int)KeyCode.Space]);
            Assert.False(Input.GetAction("Jump"));
            Assert.Equal(new Vector2(0, 1), Input.GetAxis2D("Move"));
        }
        // The failure is reported as a Warn log line through the bridge.
        Assert.StartsWith("log \"Warn\" \"Input map failed to load:", Capture(() => Input.LoadActions("missing.json"))[0]);
    }
}
