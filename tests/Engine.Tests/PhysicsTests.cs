/*
 * Checks Physics2D over whole frames. The expected numbers match one step of 1/60 s per frame,
 * with velocity updated before position. The tests cover gravity, forces, drag, the speed cap,
 * sleep, MovePosition on dynamic, kinematic and static bodies, collision and trigger callbacks,
 * and how overlaps are shared or skipped.
 */
using Xunit;

namespace Engine.Tests;

public sealed class PhysicsTests : TestGame
{
    /// <summary>
    /// Sets its body's velocity to Push before every physics step.
    /// </summary>
    private sealed class Mover : Recorder
    {
        public Vector2 Push;
        /// <summary>
        /// Setting the velocity in FixedUpdate makes Push the speed the body moves at in the coming
        /// step.
        /// </summary>
        public override void FixedUpdate(float fixedDeltaTime) => GetComponent<Rigidbody2D>()!.Velocity = Push;
    }

    private static Rigidbody2D Body(float x = 0, float y = 0) => Spawn(x, y).AddComponent<Rigidbody2D>();

    /// <summary>
    /// A body one unit left of a 64-wide box at (32, 0), moving right at 2 units a step.
    /// </summary>
    private static Mover MoverLeftOfWall()
    {
        // With default 64 boxes the player spans -65 to -1 and the wall spans 0 to 64. A speed of
        // 120 × 1/60 moves the player 2 units a step.
        var player = Scene.Spawn(new Mover { Push = new Vector2(120, 0) });
        player.Transform.Position = new Vector2(-33, 0);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        return player;
    }

    private static void Near(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.X, actual.X, 3);
        Assert.Equal(expected.Y, actual.Y, 3);
    }

    [Fact]
    public void GravityAndForcesMoveBodiesEachStep()
    {
        // A gravity of 600 gives a velocity of 600 × 1/60 = 10, then a position of 10/60. A force
        // of 120 on mass 2 gives 60 × 1/60 = 1, then a position of 1/60.
        Physics2D.SetGravity(new Vector2(0, 600));
        var falling = Body();
        falling.UseGravity = true;
        var pushed = Body();
        pushed.Mass = 2;
        pushed.AddForce(new Vector2(120, 0));

        RunFrames();

        Near(new Vector2(0, 10), falling.Velocity);
        Near(new Vector2(0, 10f / 60), falling.Transform.Position);
        Near(new Vector2(1, 0), pushed.Velocity);
        Near(new Vector2(1f / 60, 0), pushed.Transform.Position);
    }

    [Fact]
    public void DragSpeedLimitSleepAndMoveRules()
    {
        var dragged = Body();
        dragged.Velocity = new Vector2(100, 0);
        // Drag 6 removes 6/60, a tenth, taking 100 to 90. A speed of 1000 is expected to be capped
        // at 900, and a tiny velocity puts the body to sleep at zero.
        dragged.LinearDrag = 6;
        var fast = Body();
        fast.Velocity = new Vector2(0, 1000);
        var slow = Body();
        slow.Velocity = new Vector2(.0005f, 0);
        var moved = Body();
        moved.Velocity = new Vector2(60, 0);
        moved.AddForce(new Vector2(60, 0));
        // MovePosition replaces this step's motion, but the force still adds 60 × 1/60 to the
        // velocity. The next frame therefore moves the body by 61/60, to 51 + 1/60.
        moved.MovePosition(new Vector2(50, 50));
        var kinematic = Body();
        // Velocity does not move a kinematic body and MovePosition does not move a static one,
        // though MovePosition does move the kinematic body.
        kinematic.IsKinematic = true;
        kinematic.Velocity = new Vector2(60, 0);
        var fixedBody = Body();
        fixedBody.IsStatic = true;
        fixedBody.MovePosition(new Vector2(50, 50));

        RunFrames();

        Near(new Vector2(90, 0), dragged.Velocity);
        Near(new Vector2(0, 900), fast.Velocity);
        Assert.True(slow.IsSleeping);
        Assert.Equal(Vector2.Zero, slow.Velocity);
        Assert.Equal(new Vector2(50, 50), moved.Transform.Position);
        Assert.Equal(Vector2.Zero, kinematic.Transform.Position);
        Assert.Equal(Vector2.Zero, fixedBody.Transform.Position);

        kinematic.MovePosition(new Vector2(-5, 0));
        RunFrames();
        Near(new Vector2(51 + 1f / 60, 50), moved.Transform.Position);
        Assert.Equal(new Vector2(-5, 0), kinematic.Transform.Position);
    }

    [Fact]
    public void CollisionsCallBackAndPushBodiesOutOfWalls()
    {
        var player = MoverLeftOfWall();
        player.GetComponent<BoxCollider2D>()!.Layer = CollisionLayer.Player;
        var wall = Scene.Spawn(new Recorder());
        wall.Transform.Position = new Vector2(32, 0);
        wall.AddComponent<BoxCollider2D>().Layer = CollisionLayer.Wall;

        // One step leaves a 1-unit overlap, and the player is pushed back to -32, edge to edge.
        // The next frame stays in contact, and the reversed push separates them, so both sides get
        // enter, stay and exit.
        RunFrames();
        Near(new Vector2(-32, 0), player.Transform.Position);
        RunFrames();
        player.Push = new Vector2(-120, 0);
        RunFrames();

        string[] expected = ["CollisionEnter", "CollisionStay", "CollisionExit"];
        Assert.Equal(expected, player.Calls.Where(call => call.StartsWith("Collision")));
        Assert.Equal(expected, wall.Calls.Where(call => call.StartsWith("Collision")));
    }

    [Fact]
    public void TriggersCallBackWithoutPushing()
    {
        var player = MoverLeftOfWall();
        // A collider on the Trigger layer acts as a trigger with IsTrigger unset. The player
        // passes in (-33 plus two steps of 2 is -29), and moving it to -100 ends the overlap.
        Spawn(32, 0).AddComponent<BoxCollider2D>().Layer = CollisionLayer.Trigger;

        RunFrames(2);
        Near(new Vector2(-29, 0), player.Transform.Position);
        player.Transform.Position = new Vector2(-100, 0);
        RunFrames();

        Assert.Equal(["TriggerEnter", "TriggerStay", "TriggerExit"], player.Calls.Where(call => call.StartsWith("Trigger")));
    }

    [Fact]
    public void ResolutionSplitsBetweenDynamicBodiesAndSkipsStaticAndUnlistedLayerPairs()
    {
        // Left spans -62 to 2 and right spans -2 to 62. The 4-unit overlap is split, so each moves
        // 2, to -32 and 32.
        var left = Body(-30, 0);
        left.Entity!.AddComponent<BoxCollider2D>();
        var right = Body(30, 0);
        right.Entity!.AddComponent<BoxCollider2D>();
        // A collider without a body and a collider on a static body overlap, but no collision is
        // reported.
        var wallA = Scene.Spawn(new Recorder());
        wallA.AddComponent<BoxCollider2D>();
        wallA.Transform.Position = new Vector2(500, 0);
        var wallB = Scene.Spawn(new Recorder());
        wallB.AddComponent<BoxCollider2D>();
        wallB.AddComponent<Rigidbody2D>().IsStatic = true;
        wallB.Transform.Position = new Vector2(510, 0);
        var touching = Body(0, 200);
        touching.Entity!.AddComponent<BoxCollider2D>();
        // These edges meet at x 32, an overlap of zero, so there is no collision.
        var toucher = Scene.Spawn(new Recorder());
        toucher.AddComponent<BoxCollider2D>();
        toucher.Transform.Position = new Vector2(64, 200);
        // The Player and Enemy boxes overlap, yet the player is expected not to move.
        var player = Body(-30, 400);
        player.Entity!.AddComponent<BoxCollider2D>().Layer = CollisionLayer.Player;
        Body(30, 400).Entity!.AddComponent<BoxCollider2D>().Layer = CollisionLayer.Enemy;

        RunFrames();

        Near(new Vector2(-32, 0), left.Transform.Position);
        Near(new Vector2(32, 0), right.Transform.Position);
        Assert.DoesNotContain("CollisionEnter", wallA.Calls);
        Assert.DoesNotContain("CollisionEnter", toucher.Calls);
        Near(new Vector2(-30, 400), player.Transform.Position);
    }
}
