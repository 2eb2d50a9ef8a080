/*
 * Checks that an enabled profiler logs one report per 60 frames of 1/60 s, and that each log level
 * reaches the bridge as a quoted line.
 */
using Xunit;

namespace Engine.Tests;

public sealed class ProfilerTests : TestGame
{
    [Fact]
    public void EnabledProfilerReportsOnceASecondThroughTheLog()
    {
        Spawn().AddComponent<SpriteRenderer>();
        RunFrames(30);
        Profiler.Enabled = true;

        // The 30 frames run before enabling are expected not to count, so the report appears only
        // on the 60th frame after it.
        Assert.DoesNotContain(RunFrames(59), line => line.StartsWith("log"));
        var report = Assert.Single(RunFrames(1), line => line.StartsWith("log"));
        Assert.Matches("^log \"Info\" \"\\[Profiler\\] FPS: 60 \\| Frame: 16.67 ms .* Entities: 1 \\| Sprites: 1 \\| Colliders: 0", report);
    }

    [Fact]
    public void LogLevelsGoThroughTheBridge()
    {
        var lines = Capture(() =>
        {
            Log.Info("a b");
            Log.Warn("x\ny");
            Log.Error("é");
        });

        Assert.Equal(["log \"Info\" \"a b\"", "log \"Warn\" \"x\\ny\"", "log \"Error\" \"é\""], lines);
    }
}
