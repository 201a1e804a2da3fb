using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks the person to a position from the data context, one tick at a time, until the person is within goalRange of it
/// (measured flat) on its tile, so that a walk to a spot just across a block's border (a queue's guest to the
/// entrance's gate) ends on that block. The speed is the person's walking speed, capped by
/// "WalkToPositionAction_speedLimit" when a node sets it (queues slow down behind the person in front). On paths the
/// person stays on the surface of the block they are on; with walkOnTerrain they follow the terrain; elsewhere (inside
/// rides) the height changes evenly towards the target. Unless switched off, the person steers around visible people
/// right in front of them.
/// </summary>
public class WalkToPositionAction : BehaviourTree.Node
{
    private const string inSpeedLimit = "WalkToPositionAction_speedLimit";

    private const float defaultGoalRange = 0.02f;

    private const float avoidanceRadius = 0.25f;

    private const float avoidanceMaxHeightDifference = 0.3f;

    private string inPosition;

    private float goalRange;

    private bool walkOnTerrain;

    private bool avoidPeople = true;

    private Person person;

    public WalkToPositionAction(string inPosition) : this(inPosition, defaultGoalRange, false)
    {
    }

    public WalkToPositionAction(string inPosition, bool walkOnTerrain) : this(inPosition, defaultGoalRange, walkOnTerrain)
    {
    }

    public WalkToPositionAction(string inPosition, float goalRange) : this(inPosition, goalRange, false)
    {
    }

    public WalkToPositionAction(string inPosition, float goalRange, bool walkOnTerrain)
    {
        this.inPosition = inPosition;
        this.goalRange = goalRange;
        this.walkOnTerrain = walkOnTerrain;
    }

    public WalkToPositionAction setAvoidPeople(bool avoidPeople)
    {
        this.avoidPeople = avoidPeople;
        return this;
    }

    public override void initialize(BehaviourTree.DataContext dataContext)
    {
        person = dataContext.person;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Vector3 target = dataContext.getVector3(inPosition);

        person.interpolateMovement();
        Vector3 position = person.currentPosition;

        Vector3 offset = target - position;
        offset.y = 0;
        float distance = offset.magnitude;
        // A distance of 0 means both points share a tile, so with goalRange >= 0 this returns
        // before the division by distance below.
        if (distance <= goalRange && Mathf.FloorToInt(position.x) == Mathf.FloorToInt(target.x) && Mathf.FloorToInt(position.z) == Mathf.FloorToInt(target.z))
        {
            person.velocity = Vector3.zero;
            person.needsLerpRotation = false;

            // An invisible person stays RUNNING, standing still, until their registered position
            // has caught up.
            if (!person.isVisible && !hasRegisteredArrival(target))
            {
                return BehaviourTree.Node.Result.RUNNING;
            }

            return BehaviourTree.Node.Result.SUCCESS;
        }

        Vector3 direction = offset / distance;

        float walkingSpeed = person.calculateWalkingSpeed();
        // The key may be unset or hold another type. Only a float below the walking speed applies,
        // and a negative limit becomes 0.
        object speedLimit = dataContext.get<object>(inSpeedLimit);
        if (speedLimit is float && (float)speedLimit < walkingSpeed)
        {
            walkingSpeed = Mathf.Max(0f, (float)speedLimit);
        }

        // At speed 1.5 and deltaTime 1/12 the step is 0.125.
        float step = walkingSpeed * deltaTime;
        Vector3 newPosition;
        // The final step lands exactly on the target instead of overshooting it, and it skips
        // steering.
        if (step >= distance)
        {
            // arrive: on the target itself (targets at a block's border, like a shop's counter, lie just inside it)
            newPosition = target;
            step = distance;
        }
        else
        {
            Vector3 walkDirection = direction;
            if (avoidPeople && person.isVisible)
            {
                walkDirection = steerAroundPeople(position, direction, dataContext.gameController.park);
            }

            newPosition = position + walkDirection * step;
        }

        if (walkOnTerrain)
        {
            newPosition.y = dataContext.gameController.park.getHeightAt(newPosition);
        }
        else if (person.currentBlock != null)
        {
            newPosition.y = person.currentBlock.getTopSideY(newPosition);
        }
        else
        {
            // Lerping by step / distance makes the height reach target.y on the same tick as the
            // position. A step of 0.1 out of 0.4 covers a quarter of the height gap.
            newPosition.y = Mathf.Lerp(position.y, target.y, step / distance);
        }

        // Velocity comes from the actual displacement, steering included, and is zero when
        // deltaTime is 0 to avoid dividing by it.
        person.velocity = deltaTime > 0f ? (newPosition - position) / deltaTime : Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(walkingSpeed);
        person.currentPosition = newPosition;

        Vector3 facing = newPosition - position;
        facing.y = 0;
        // When the person barely moved, the walking direction is used, since a zero vector gives
        // no rotation.
        person.currentRotation = Quaternion.LookRotation(facing.sqrMagnitude > 0.0000001f ? facing : direction);
        person.lerpRotation();

        return BehaviourTree.Node.Result.RUNNING;
    }

    /// <summary>
    /// A person who isn't visible is shown (and put on blocks, Person.onMoved) one tick behind where they walked to.
    /// The walk only ends once that position has arrived as well, so that the nodes after it see the block the
    /// person really stands on.
    /// </summary>
    private bool hasRegisteredArrival(Vector3 target)
    {
        Vector3 registeredOffset = target - person.cachedTransform.position;
        registeredOffset.y = 0;
        return registeredOffset.magnitude <= goalRange + 0.001f;
    }

    /// <summary>
    /// Bends the walking direction away from people close in front (only visible people are kept in the park's bins).
    /// </summary>
    private Vector3 steerAroundPeople(Vector3 position, Vector3 direction, Park park)
    {
        // Only people in the bin of the person's own tile are considered.
        List<Person> nearbyPersons = park.getPersonsFromBin(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));

        Vector3 avoidance = Vector3.zero;
        for (int i = nearbyPersons.Count - 1; i >= 0; i--)
        {
            Person other = nearbyPersons[i];
            if (other == null || other == person)
            {
                continue;
            }

            Vector3 toOther = other.currentPosition - position;
            if (Mathf.Abs(toOther.y) > avoidanceMaxHeightDifference)
            {
                continue;
            }

            toOther.y = 0;
            float distance = toOther.magnitude;
            // ahead is the distance along the walking direction. People beside or behind (ahead <=
            // 0) are ignored.
            float ahead = Vector3.Dot(toOther, direction);
            if (distance > avoidanceRadius || ahead <= 0f)
            {
                continue;
            }

            Vector3 lateral = toOther - direction * ahead;
            // Someone exactly in line gives no lateral offset, so the person steers to a fixed
            // side, perpendicular to the direction.
            Vector3 away = lateral.sqrMagnitude > 0.000001f ? -lateral.normalized : Vector3.Cross(Vector3.up, direction);
            // The push falls off linearly. Someone 0.1 away weighs 1 - 0.1 / 0.25 = 0.6.
            avoidance += away * (1f - distance / avoidanceRadius);
        }

        if (avoidance == Vector3.zero)
        {
            return direction;
        }

        return (direction + avoidance).normalized;
    }

    public override string ToString()
    {
        return base.ToString() + "(" + inPosition + ")";
    }
}
