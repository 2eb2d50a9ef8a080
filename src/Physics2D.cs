/*
 * Runs fixed-timestep 2D physics. AccumulateAndStep turns variable frame time into whole ticks.
 * Each tick runs entity fixed updates, integrates every Rigidbody2D, then finds overlapping
 * BoxCollider2D pairs through a uniform grid. Overlaps become collision or trigger callbacks, and
 * solid overlaps that involve a dynamic body are pushed apart along the shallower axis. Pairs in
 * contact are kept by entity-id key from tick to tick, so a callback is sent as enter on the first
 * overlapping tick, as stay while the overlap lasts and as exit once it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine;

/// <summary>
/// Fixed-timestep 2D physics runtime.
///
/// - deterministic broad phase (constant-cell grid),
/// - enter/stay/exit callbacks for both colliders and triggers.
/// </summary>
public static class Physics2D
{
    public static float FixedDeltaTime { get; set; } = 1f / 60f;
    public static int CollisionChecks { get; private set; }
    public static int ColliderCount { get; private set; }

    private static float _accumulator;
    private static Vector2 _gravity = Vector2.Zero;

    // Pair keys currently in contact, used to diff enter/stay/exit across ticks.
    private static readonly HashSet<long> ActiveCollisionPairs = new();
    private static readonly HashSet<long> ActiveTriggerPairs = new();

    // Fixed-cell spatial hash: stable cell size regardless of collider count.
    private const float CellSize = 128f;
    private static readonly Dictionary<(int X, int Y), List<BoxCollider2D>> Grid = new();
    private static readonly HashSet<long> TestedPairs = new();

    public static void SetGravity(Vector2 gravity)
    {
        _gravity = gravity;
    }

    /// <summary>
    /// Steps physics for accumulated time.
    /// </summary>
    public static int AccumulateAndStep(float deltaTime)
    {
        // Frame time is capped at 0.05 s. With the default 1/60 s step, one call runs at most
        // three ticks, and the remainder waits for the next call.
        _accumulator += Math.Clamp(deltaTime, 0f, .05f);
        int steps = 0;
        while (_accumulator >= FixedDeltaTime)
        {
            // Entity fixed updates run before integration, so velocities they set take effect in
            // the same tick.
            Scene.FixedUpdateEntities(FixedDeltaTime);
            Step(FixedDeltaTime);
            _accumulator -= FixedDeltaTime;
            steps++;
        }
        return steps;
    }

    public static void Step(float fixedDeltaTime)
    {
        // Step is public, so the same 0.05 s cap also applies when it is called directly.
        var dt = Math.Clamp(fixedDeltaTime, 0f, .05f);

        // Only bodies integrate.
        foreach (var body in Scene.GetComponents<Rigidbody2D>())
        {
            body.Integrate(dt, _gravity);
        }

        ResolveCollisions();
    }

    internal static void Reset()
    {
        ActiveCollisionPairs.Clear();
        ActiveTriggerPairs.Clear();
        Grid.Clear();
        TestedPairs.Clear();
        _accumulator = 0f;
        _gravity = Vector2.Zero;
        FixedDeltaTime = 1f / 60f;
        CollisionChecks = 0;
        ColliderCount = 0;
    }

    private static void ResolveCollisions()
    {
        // The grid is rebuilt from scratch every tick, so ColliderCount and CollisionChecks
        // describe only the latest tick.
        var colliders = Scene.GetComponents<BoxCollider2D>().ToList();
        ColliderCount = colliders.Count;
        CollisionChecks = 0;

        Grid.Clear();
        TestedPairs.Clear();
        foreach (var collider in colliders)
        {
            InsertCollider(collider);
        }

        var current = new HashSet<long>();
        var currentTriggers = new HashSet<long>();

        foreach (var collider in colliders)
        {
            if (collider.Entity is null)
            {
                continue;
            }

            foreach (var other in QueryNearby(collider))
            {
                // Guard against null entities and duplicate pair tests
                // when the same pair shares multiple cells.
                if (other.Entity is null || collider.Entity.Id >= other.Entity.Id || !CanCollide(collider, other))
                {
                    continue;
                }

                var key = PairKey(collider.Entity.Id, other.Entity.Id);
                // The key names entities, not colliders. When entities carry several colliders,
                // only the first pair reached in a tick is tested.
                if (!TestedPairs.Add(key))
                {
                    continue;
                }
                CollisionChecks++;
                if (!collider.Bounds.Intersects(other.Bounds))
                {
                    continue;
                }

                // A pair counts as a trigger if either side is flagged IsTrigger or sits on the
                // Trigger layer. Such pairs get callbacks but are never pushed apart.
                bool isTriggerPair = collider.IsTrigger || other.IsTrigger
                    || collider.Layer == CollisionLayer.Trigger || other.Layer == CollisionLayer.Trigger;
                if (isTriggerPair)
                {
                    currentTriggers.Add(key);
                    DispatchTrigger(collider, other, ActiveTriggerPairs.Contains(key));
                    continue;
                }

                current.Add(key);
                DispatchCollision(collider, other, ActiveCollisionPairs.Contains(key));
                ResolveSolid(collider, other);
            }
        }

        // Exits must be worked out against the previous tick's sets before those sets are replaced
        // with this tick's pairs.
        DispatchExits(ActiveCollisionPairs, current, false);
        DispatchExits(ActiveTriggerPairs, currentTriggers, true);
        ActiveCollisionPairs.Clear();
        foreach (var key in current)
        {
            ActiveCollisionPairs.Add(key);
        }
        ActiveTriggerPairs.Clear();
        foreach (var key in currentTriggers)
        {
            ActiveTriggerPairs.Add(key);
        }
    }

    private static void InsertCollider(BoxCollider2D collider)
    {
        foreach (var cell in GetCells(collider.Bounds))
        {
            if (!Grid.TryGetValue(cell, out var bucket))
            {
                bucket = new List<BoxCollider2D>(8);
                Grid[cell] = bucket;
            }
            bucket.Add(collider);
        }
    }

    private static IEnumerable<BoxCollider2D> QueryNearby(BoxCollider2D collider)
    {
        // Candidates are deduplicated by entity id. A collider that spans several cells is
        // returned once, and at most one collider per entity is returned.
        var yielded = new HashSet<int>();
        foreach (var cell in GetCells(collider.Bounds))
        {
            if (!Grid.TryGetValue(cell, out var list))
            {
                continue;
            }
            foreach (var candidate in list)
            {
                if (candidate.Entity is null)
                {
                    continue;
                }
                if (yielded.Add(candidate.Entity.Id))
                {
                    yield return candidate;
                }
            }
        }
    }

    private static IEnumerable<(int X, int Y)> GetCells(Bounds2D bounds)
    {
        int minX = (int)MathF.Floor(bounds.Min.X / CellSize);
        // Subtracting 0.001 keeps a box whose edge lies exactly on a cell border out of the next
        // cell. A box with Min.X 0 and Max.X 128 covers only column 0.
        int maxX = (int)MathF.Floor((bounds.Max.X - .001f) / CellSize);
        int minY = (int)MathF.Floor(bounds.Min.Y / CellSize);
        int maxY = (int)MathF.Floor((bounds.Max.Y - .001f) / CellSize);
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                yield return (x, y);
            }
        }
    }

    private static void DispatchCollision(BoxCollider2D a, BoxCollider2D b, bool wasActive)
    {
        if (a.Entity is null || b.Entity is null)
        {
            return;
        }
        // Both entities are notified, the first collider's entity first. wasActive chooses stay
        // over enter.
        if (wasActive)
        {
            a.Entity.CollisionStayInternal(b.Entity);
            b.Entity.CollisionStayInternal(a.Entity);
        }
        else
        {
            a.Entity.CollisionEnterInternal(b.Entity);
            b.Entity.CollisionEnterInternal(a.Entity);
        }
    }

    private static void DispatchTrigger(BoxCollider2D a, BoxCollider2D b, bool wasActive)
    {
        if (a.Entity is null || b.Entity is null)
        {
            return;
        }
        if (wasActive)
        {
            a.Entity.TriggerStayInternal(b.Entity);
            b.Entity.TriggerStayInternal(a.Entity);
        }
        else
        {
            a.Entity.TriggerEnterInternal(b.Entity);
            b.Entity.TriggerEnterInternal(a.Entity);
        }
    }

    private static void DispatchExits(HashSet<long> oldPairs, HashSet<long> currentPairs, bool trigger)
    {
        foreach (var key in oldPairs)
        {
            if (currentPairs.Contains(key))
            {
                continue;
            }
            var (aId, bId) = ParsePair(key);
            var a = Scene.FindById(aId);
            var b = Scene.FindById(bId);
            // No exit is sent when either entity can no longer be found or has been destroyed.
            if (a is null || b is null || a.IsDestroyed || b.IsDestroyed)
            {
                continue;
            }
            if (trigger)
            {
                a.TriggerExitInternal(b);
                b.TriggerExitInternal(a);
            }
            else
            {
                a.CollisionExitInternal(b);
                b.CollisionExitInternal(a);
            }
        }
    }

    private static void ResolveSolid(BoxCollider2D a, BoxCollider2D b)
    {
        var bodyA = a.Entity?.GetComponent<Rigidbody2D>();
        var bodyB = b.Entity?.GetComponent<Rigidbody2D>();
        // Only bodies that are neither static nor kinematic are moved. A pair with no such body is
        // left overlapping.
        bool dynamicA = bodyA is not null && !bodyA.IsStatic && !bodyA.IsKinematic;
        bool dynamicB = bodyB is not null && !bodyB.IsStatic && !bodyB.IsKinematic;
        if (!dynamicA && !dynamicB)
        {
            return;
        }

        var boundsA = a.Bounds;
        var boundsB = b.Bounds;
        float overlapX = MathF.Min(boundsA.Max.X, boundsB.Max.X) - MathF.Max(boundsA.Min.X, boundsB.Min.X);
        float overlapY = MathF.Min(boundsA.Max.Y, boundsB.Max.Y) - MathF.Max(boundsA.Min.Y, boundsB.Min.Y);
        if (overlapX <= 0f || overlapY <= 0f)
        {
            return;
        }

        Vector2 centerA = boundsA.Center;
        Vector2 centerB = boundsB.Center;
        bool split = dynamicA && dynamicB;
        // Separation uses the smaller overlap. Example: A spans x 0..10 and B spans x 8..18,
        // overlapping by 2 on x and 6 on y. A's center is left of B's, so A is pushed by -2 and B
        // by +2, or 1 each when both are dynamic.
        if (overlapX < overlapY)
        {
            float push = centerA.X < centerB.X ? -overlapX : overlapX;
            ApplyPush(a, dynamicA, new Vector2(push, 0f), split);
            ApplyPush(b, dynamicB, new Vector2(-push, 0f), split);
            // Velocity along the push axis is zeroed on each body that exists, including a static
            // or kinematic one.
            ZeroVelocityX(bodyA);
            ZeroVelocityX(bodyB);
        }
        else
        {
            float push = centerA.Y < centerB.Y ? -overlapY : overlapY;
            ApplyPush(a, dynamicA, new Vector2(0f, push), split);
            ApplyPush(b, dynamicB, new Vector2(0f, -push), split);
            ZeroVelocityY(bodyA);
            ZeroVelocityY(bodyB);
        }
    }

    private static void ApplyPush(BoxCollider2D collider, bool isDynamic, Vector2 push, bool split)
    {
        if (!isDynamic || collider.Entity is null)
        {
            return;
        }
        collider.Entity.Transform.Position += split ? push * .5f : push;
    }

    private static void ZeroVelocityX(Rigidbody2D? body)
    {
        if (body is not null)
        {
            body.Velocity = new Vector2(0f, body.Velocity.Y);
        }
    }

    private static void ZeroVelocityY(Rigidbody2D? body)
    {
        if (body is not null)
        {
            body.Velocity = new Vector2(body.Velocity.X, 0f);
        }
    }

    private static bool CanCollide(BoxCollider2D a, BoxCollider2D b)
    {
        // A collider whose entity is inactive is left out of both collisions and triggers.
        if (a.Entity?.Active == false || b.Entity?.Active == false)
        {
            return false;
        }
        if (a.IsStatic && b.IsStatic && !a.IsTrigger && !b.IsTrigger)
        {
            return false; // Static overlaps are never resolved or reported.
        }

        bool triggerPair = a.Layer == CollisionLayer.Trigger || b.Layer == CollisionLayer.Trigger;
        if (triggerPair)
        {
            return true; // Trigger callbacks are filtered later by IsTrigger/layer checks.
        }

        // Default collides with every layer. Otherwise only the listed layer pairs collide, such
        // as Player with Wall and Enemy with Wall, while Player with Enemy does not.
        return (a.Layer, b.Layer) switch
        {
            (CollisionLayer.Player, CollisionLayer.Wall) => true,
            (CollisionLayer.Player, CollisionLayer.Trigger) => true,
            (CollisionLayer.Wall, CollisionLayer.Player) => true,
            (CollisionLayer.Wall, CollisionLayer.Enemy) => true,
            (CollisionLayer.Enemy, CollisionLayer.Wall) => true,
            (CollisionLayer.Trigger, CollisionLayer.Player) => true,
            (CollisionLayer.Default, _) => true,
            (_, CollisionLayer.Default) => true,
            _ => false
        };
    }

    private static long PairKey(int a, int b)
    {
        int minId = Math.Min(a, b);
        int maxId = Math.Max(a, b);
        // The smaller id goes in the high 32 bits and the larger in the low 32, so the key is the
        // same in either order. Ids 3 and 7 give 3 << 32 | 7.
        return ((long)minId << 32) | (uint)maxId;
    }

    /// <summary>
    /// Reverses PairKey and returns the smaller id first.
    /// </summary>
    private static (int A, int B) ParsePair(long key) => ((int)(key >> 32), (int)(key & 0xFFFFFFFF));
}
