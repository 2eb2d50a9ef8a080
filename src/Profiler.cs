/*
 * Records timing for the update, physics and render phases. While enabled, it logs a one-line
 * summary of frame rate and scene and physics counters about once per second of accumulated frame
 * time.
 */
using System;
using System.Diagnostics;

namespace Engine;

public static class Profiler
{
    private static readonly Stopwatch Watch = new();
    private static double _reportTimer;
    private static int _frames;

    public static bool Enabled { get; set; }
    public static double UpdateMs { get; private set; }
    public static double PhysicsMs { get; private set; }
    public static double RenderMs { get; private set; }
    public static int Sprites { get; set; }

    public static void Reset()
    {
        Enabled = false;
        _reportTimer = 0;
        _frames = 0;
        UpdateMs = 0;
        PhysicsMs = 0;
        RenderMs = 0;
        Sprites = 0;
    }

    internal static long StartSection() => Stopwatch.GetTimestamp();

    /// <summary>
    /// Converts the tick difference to milliseconds. 25,000 ticks at a frequency of 10,000,000 per
    /// second is 2.5 ms.
    /// </summary>
    internal static double EndSectionMs(long start) =>
        (Stopwatch.GetTimestamp() - start) * 1000.0 / Stopwatch.Frequency;

    internal static void SetUpdateMs(double value) => UpdateMs = value;
    internal static void SetPhysicsMs(double value) => PhysicsMs = value;
    internal static void SetRenderMs(double value) => RenderMs = value;

    internal static void EndFrame(float deltaTime)
    {
        if (!Enabled)
        {
            return;
        }
        _frames++;
        _reportTimer += deltaTime;
        if (_reportTimer < 1)
        {
            return;
        }
        // FPS is averaged over the window, so 61 frames across 1.02 s gives about 59.8. The phase
        // times are the latest values set, not averages.
        var fps = _frames / _reportTimer;
        Log.Info($"[Profiler] FPS: {fps:F0} | Frame: {1000.0 / Math.Max(1, fps):F2} ms | Update: {UpdateMs:F2} ms | Physics: {PhysicsMs:F2} ms | Render: {RenderMs:F2} ms | Entities: {Scene.EntityCount} | Sprites: {Sprites} | Colliders: {Physics2D.ColliderCount} | Collision Checks: {Physics2D.CollisionChecks}");
        _frames = 0;
        _reportTimer = 0;
    }
}
