/*
 * Simulates a fixed-size pool of particles that start at the entity's position, fly outward at an
 * angle set by their slot index, age out after their lifetime and are drawn as squares. Update
 * spawns new particles at EmitRate while the emitter is playing and looping, then ages and moves
 * the live ones. RenderParticles draws whatever is alive.
 */
using System;

namespace Engine;

public sealed class ParticleEmitter : Component
{
    private Particle[] _particles = new Particle[128];
    private float _emitAccumulator;
    private bool _playing;

    public float EmitRate { get; set; } = 20f;
    public float Lifetime { get; set; } = .5f;
    public float Speed { get; set; } = 120f;
    public float Size { get; set; } = 6f;
    public Color Color { get; set; } = new(210, 220, 235);
    public bool Loop { get; set; } = true;
    public int MaxParticles
    {
        get => _particles.Length;
        // Setting this allocates a new pool of 1 to 4096 slots, and every live particle is
        // discarded.
        set => _particles = new Particle[Math.Clamp(value, 1, 4096)];
    }

    public void Play() => _playing = true;
    public void Stop() => _playing = false;

    public void Emit(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnParticle();
        }
    }

    public override void Update(float deltaTime)
    {
        // Capping the step at 0.05 s stops one long frame stall from moving particles far in a
        // single jump.
        var dt = Math.Clamp(deltaTime, 0f, .05f);
        // Emit can still be called directly while stopped or with Loop off. Only the automatic
        // stream needs both flags.
        if (_playing && Loop && EmitRate > 0f)
        {
            _emitAccumulator += EmitRate * dt;
            // The fractional remainder carries over between frames. At 20 per second and 0.016 s
            // frames the accumulator gains 0.32 each frame, so one particle spawns about every
            // fourth frame.
            int count = (int)_emitAccumulator;
            if (count > 0)
            {
                Emit(count);
                _emitAccumulator -= count;
            }
        }
        for (int i = 0; i < _particles.Length; i++)
        {
            if (!_particles[i].Alive)
            {
                continue;
            }
            _particles[i].Age += dt;
            if (_particles[i].Age >= _particles[i].Lifetime)
            {
                _particles[i].Alive = false;
                continue;
            }
            _particles[i].Position += _particles[i].Velocity * dt;
        }
    }

    internal int RenderParticles()
    {
        int rendered = 0;
        for (int i = 0; i < _particles.Length; i++)
        {
            if (!_particles[i].Alive)
            {
                continue;
            }
            EngineRuntimeBridge.EmitRectangle(_particles[i].Position.X, _particles[i].Position.Y, Size, Size, Color);
            rendered++;
        }
        return rendered;
    }

    private void SpawnParticle()
    {
        // Uses the first free slot. When the pool is full the spawn is dropped, so Emit may create
        // fewer particles than it was asked for.
        for (int i = 0; i < _particles.Length; i++)
        {
            if (_particles[i].Alive)
            {
                continue;
            }
            // Deterministic spread: golden-angle distribution per particle slot.
            float angle = i * 2.39996323f % (MathF.PI * 2f);
            _particles[i] = new Particle
            {
                Alive = true,
                Position = Transform.Position,
                Velocity = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * Speed,
                Age = 0f,
                Lifetime = Lifetime
            };
            return;
        }
    }

    private struct Particle
    {
        public bool Alive;
        public Vector2 Position;
        public Vector2 Velocity;
        public float Age;
        public float Lifetime;
    }
}
