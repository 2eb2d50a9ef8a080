/*
 * Holds a body's velocity together with a queued force or queued position. Integrate advances the
 * body by one fixed step and writes the result to the entity's Transform.
 */
namespace Engine;

public sealed class Rigidbody2D : Component
{
    private Vector2 _pendingForce;
    private Vector2? _pendingMovePosition;
    public Vector2 Velocity { get; set; } = Vector2.Zero;
    public float Mass { get; set; } = 1f;
    public float GravityScale { get; set; } = 1f;
    public bool IsStatic { get; set; }
    public bool IsKinematic { get; set; }
    public bool UseGravity { get; set; }
    public float LinearDrag { get; set; }
    public bool FreezeRotation { get; set; } = true;
    public float MaxSpeed { get; set; } = 900f;
    public bool NeverSleep { get; set; }
    public bool IsSleeping { get; private set; }
    public void AddForce(Vector2 force) { _pendingForce += force; IsSleeping = false; }
    public void MovePosition(Vector2 position) { _pendingMovePosition = position; IsSleeping = false; }

    internal void Integrate(float fixedDeltaTime, Vector2 gravity)
    {
        if (Entity == null || IsStatic) return;
        // A queued MovePosition replaces the whole step: the position is set while velocity and
        // pending force stay as they are for the next step.
        if (_pendingMovePosition.HasValue)
        {
            Entity.Transform.Position = _pendingMovePosition.Value;
            _pendingMovePosition = null;
        }
        else
        {
            // A kinematic body with no queued move stops here, so its pending force is not
            // cleared.
            if (IsKinematic) return;
            var velocity = Velocity;
            var safeMass = Math.Max(0.0001f, Mass);
            velocity += _pendingForce / safeMass * fixedDeltaTime;
            _pendingForce = Vector2.Zero;
            if (UseGravity) velocity += gravity * GravityScale * fixedDeltaTime;
            // With LinearDrag 2 and a step of 0.02, velocity is scaled by 0.96; very large drag
            // clamps the factor to 0 and stops the body.
            if (LinearDrag > 0f) velocity *= MathF.Max(0f, 1f - LinearDrag * fixedDeltaTime);
            var speed = velocity.Length();
            if (speed > MaxSpeed) velocity = velocity.Normalized() * MaxSpeed;
            // The speed is measured before the MaxSpeed clamp. Below 0.001 the velocity is zeroed
            // and the body marked sleeping, but sleeping does not skip later Integrate calls.
            if (!NeverSleep && speed < 0.001f) { velocity = Vector2.Zero; IsSleeping = true; }
            else IsSleeping = false;
            Velocity = velocity;
            Entity.Transform.Position += velocity * fixedDeltaTime;
        }
    }
}
