using UnityEngine;

/// <summary>
/// Puts the person exactly onto the position from the data context (e.g. the repair spot they walked close to).
/// With interpolate the last bit of the way is shown smoothly over the tick instead of as a jump.
/// </summary>
public class TeleportToPositionAction : BehaviourTree.Node
{
    private string inPosition;

    private bool interpolate;

    public TeleportToPositionAction(string inPosition, bool interpolate)
    {
        this.inPosition = inPosition;
        this.interpolate = interpolate;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Person person = dataContext.person;
        Vector3 position = dataContext.getVector3(inPosition);

        if (interpolate)
        {
            // Must be called before currentPosition changes.
            person.interpolateMovement();
            person.currentPosition = position;
        }
        else
        {
            person.setPosition(position);
        }

        // Clears velocity and walking animation, so the person stands still on the spot after the
        // jump.
        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
