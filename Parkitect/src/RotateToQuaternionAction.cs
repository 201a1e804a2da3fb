/*
 * Stops the person and zeroes their walking animation once in initialize; each run then turns
 * their current rotation towards the quaternion stored under the inRotation key. It returns
 * RUNNING while more than half a degree remains, then snaps to the target and returns SUCCESS.
 */
using UnityEngine;

/// <summary>
/// Turns the standing person on the spot until they face the rotation from the data context.
/// </summary>
public class RotateToQuaternionAction : BehaviourTree.Node
{
    private const float degreesPerSecond = 360f;

    private const float doneAngle = 0.5f;

    private string inRotation;

    public RotateToQuaternionAction(string inRotation)
    {
        this.inRotation = inRotation;
    }

    public override void initialize(BehaviourTree.DataContext dataContext)
    {
        // Zeroing velocity and animation speed before turning keeps the person on the spot.
        dataContext.person.velocity = Vector3.zero;
        dataContext.person.setAnimationSpeedFromWalkingSpeed(0f);
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Person person = dataContext.person;
        // The target is read again on every run, so a changed value in the context is followed at
        // once.
        Quaternion targetRotation = dataContext.get<Quaternion>(inRotation);

        person.interpolateMovement();
        // RotateTowards never overshoots; at 360 degrees per second and a 1/60 s frame the step is
        // 6 degrees, so a 90 degree turn takes about 15 frames.
        person.currentRotation = Quaternion.RotateTowards(person.currentRotation, targetRotation, degreesPerSecond * deltaTime);

        if (Quaternion.Angle(person.currentRotation, targetRotation) > doneAngle)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        // Snapping removes the leftover angle of up to 0.5 degrees, so the person ends exactly on
        // the target before the lerp flag is cleared.
        person.currentRotation = targetRotation;
        person.needsLerpRotation = false;
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
