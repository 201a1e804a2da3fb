using UnityEngine;

/// <summary>
/// A rotator whose arm hangs like a pendulum: driven, it spins like a Rotator; stopped while acting as a pendulum,
/// the motor lets go and the arm swings out under gravity (with damping) until it hangs still in its initial
/// orientation.
/// </summary>
public class PendulumRotator : Rotator
{
    private float pendulumLength = 1f;

    private float gravity = 9.81f;

    private float damping = 0.5f;

    [Serialized]
    private bool actAsPendulum;

    /// <param name="length">Length of the arm in metres.</param>
    /// <param name="gravity">Gravitational acceleration in metres per second squared.</param>
    /// <param name="damping">How much of its angular velocity the arm loses per second.</param>
    public void setPendulumSettings(float length, float gravity, float damping)
    {
        // Lower bound keeps g / length finite.
        pendulumLength = Mathf.Max(0.01f, length);
        this.gravity = gravity;
        this.damping = damping;
    }

    public void setActAsPendulum(bool actAsPendulum)
    {
        this.actAsPendulum = actAsPendulum;
    }

    public void setCurrentSpeed(float speed)
    {
        // Only the magnitude is kept; the sign of the motion lives in direction.
        currentSpeed = Mathf.Abs(speed);
    }

    public override void tick(float deltaTime)
    {
        // Everything but a stopping pendulum with an axis behaves like a plain Rotator.
        if (!actAsPendulum || state != State.STOPPING || axis == null)
        {
            base.tick(deltaTime);
            return;
        }

        // swing freely, in small steps for a stable integration
        int steps = Mathf.Max(1, Mathf.CeilToInt(deltaTime / 0.01f));
        float stepTime = deltaTime / steps;
        // direction and currentSpeed are in degrees; the integration below works in radians.
        float angularVelocity = direction * currentSpeed * Mathf.Deg2Rad;
        for (int i = 0; i < steps; i++)
        {
            // DeltaAngle folds the angle to -180..180, so the swing is measured from the initial
            // orientation the shortest way round.
            float swingAngle = Mathf.DeltaAngle(0f, angle) * Mathf.Deg2Rad;
            float angularAcceleration = -gravity / pendulumLength * Mathf.Sin(swingAngle) - damping * angularVelocity;
            // Velocity is updated before the rotation uses it, which keeps the swing from gaining
            // energy step by step.
            angularVelocity += angularAcceleration * stepTime;
            rotate(angularVelocity * stepTime * Mathf.Rad2Deg);
        }

        // Writes the result back into the Rotator's speed and direction, so a later start or save
        // continues from the swing's motion.
        direction = angularVelocity < 0f ? -1 : 1;
        currentSpeed = Mathf.Abs(angularVelocity) * Mathf.Rad2Deg;

        // Once within half a degree and slower than 1 degree per second the arm is snapped exactly
        // to rest and stopped, instead of creeping on forever.
        if (Mathf.Abs(Mathf.DeltaAngle(0f, angle)) < 0.5f && currentSpeed < 1f)
        {
            rotate(-Mathf.DeltaAngle(0f, angle));
            currentSpeed = 0f;
            changeState(State.STOPPED);
        }
    }
}
