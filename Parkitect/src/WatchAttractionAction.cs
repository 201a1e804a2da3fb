using UnityEngine;

/// <summary>
/// The guest stands and watches a position (a ride passing by) for a while: the head layer of the animator fades in
/// and the head turns towards the position. Ends successfully after the watching time; WatchAttractionBehaviour
/// fades the head layer out again.
/// </summary>
public class WatchAttractionAction : BehaviourTree.Node
{
    private const float minWatchDuration = 10f;

    private const float maxWatchDuration = 25f;

    private const float headLayerFadeInDuration = 1f;

    private const float maxHeadHorizontalAngle = 90f;

    private const float maxHeadVerticalAngle = 45f;

    private const float headHeight = 0.5f;

    private string inWatchedPosition;

    private Person person;

    private float remainingDuration;

    private float elapsedTime;

    private float headLayerWeight;

    private ExecuteOnMainThread.ExecuteOnMainThreadMethod applyHeadLayerWeightMethod;

    public WatchAttractionAction(string inWatchedPosition)
    {
        this.inWatchedPosition = inWatchedPosition;
        // The delegate is cached once so that queuing it each tick doesn't allocate a new one.
        applyHeadLayerWeightMethod = applyHeadLayerWeight;
    }

    public override void initialize(BehaviourTree.DataContext dataContext)
    {
        person = dataContext.person;
        // The random watching time is between 10 and 25, in deltaTime units.
        remainingDuration = RandomGenerator.Range(minWatchDuration, maxWatchDuration);
        elapsedTime = 0f;
        headLayerWeight = 0f;

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        remainingDuration -= deltaTime;
        elapsedTime += deltaTime;

        // Invisible guests don't turn their head, but the timer still runs.
        if (person.isVisible)
        {
            lookAt(dataContext.getVector3(inWatchedPosition));
        }

        if (remainingDuration > 0f)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        return BehaviourTree.Node.Result.SUCCESS;
    }

    private void lookAt(Vector3 watchedPosition)
    {
        Vector3 headPosition = person.currentPosition + Vector3.up * headHeight;
        Vector3 localDirection = Quaternion.Inverse(person.currentRotation) * (watchedPosition - headPosition);

        // Angles are taken relative to the body and scaled to -1..1. 45 degrees to the side gives
        // 0.5, and anything beyond 90 clamps to 1.
        float horizontalAngle = Mathf.Atan2(localDirection.x, localDirection.z) * Mathf.Rad2Deg;
        float flatDistance = new Vector2(localDirection.x, localDirection.z).magnitude;
        float verticalAngle = Mathf.Atan2(localDirection.y, flatDistance) * Mathf.Rad2Deg;

        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadHorizontal,
            Mathf.Clamp(horizontalAngle / maxHeadHorizontalAngle, -1f, 1f));
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadVertical,
            Mathf.Clamp(verticalAngle / maxHeadVerticalAngle, -1f, 1f));

        // The weight fades in over the first second of watching. Nothing more is queued once it
        // reaches 1.
        if (headLayerWeight < 1f)
        {
            headLayerWeight = Mathfx.Hermite(0f, 1f, Mathf.Clamp01(elapsedTime / headLayerFadeInDuration));
            ExecuteOnMainThread.add(applyHeadLayerWeightMethod);
        }
    }

    private void applyHeadLayerWeight()
    {
        // This runs later on the main thread, by which time the person or animator may be gone.
        if (person != null && person.animator != null)
        {
            person.animator.SetLayerWeight(Person.animationHeadLayerIndex, headLayerWeight);
        }
    }
}
