/*
 * Checks ParticleEmitter through the bridge lines each frame prints.
 */
using Xunit;

namespace Engine.Tests;

public sealed class ParticleTests : TestGame
{
    [Fact]
    public void PlayedParticlesAreDrawnMovedAndExpire()
    {
        var emitter = Spawn(100, 100).AddComponent<ParticleEmitter>();
        emitter.EmitRate = 60;
        emitter.Speed = 60;
        emitter.Lifetime = .04f;
        emitter.Play();

        // A rate of 60 over a 1/60 s frame emits one particle, which moves 1 unit to x 101.
        Assert.Equal(["camera 0 0 1 1280 720", "rect 101 100 6 6 210 220 235 255"], RunFrames());
        emitter.Stop();
        // The particle survives frame two (age about 0.033 under 0.04) and is gone in frame three.
        Assert.Equal(2, RunFrames().Length);
        Assert.Single(RunFrames());
    }

    [Fact]
    public void EmitFillsThePoolAndDropsTheRest()
    {
        var emitter = Spawn().AddComponent<ParticleEmitter>();
        emitter.MaxParticles = 0;
        emitter.Emit(3);
        Assert.Single(RunFrames(), line => line.StartsWith("rect"));

        emitter.MaxParticles = 3;
        emitter.Emit(10);
        Assert.Equal(3, RunFrames().Count(line => line.StartsWith("rect")));
        Assert.Equal(3, Profiler.Sprites);
    }
}
