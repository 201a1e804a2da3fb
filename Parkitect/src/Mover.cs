using UnityEngine;

/// <summary>
/// Moves a transform of a flat ride between two local positions ("from" and "to") over a given time, easing in and out.
/// Its progress is saved with the ride; Initialize() hooks it up to the transform again after loading.
/// </summary>
public class Mover : SerializedRawObject
{
    private Transform axis;

    private Vector3 fromPosition;

    private Vector3 toPosition;

    private float duration = 1f;

    // progress from "from" (0) to "to" (1)
    [Serialized]
    private float currentPosition;

    [Serialized]
    private float targetPosition;

    public void Initialize(Transform axis, Vector3 fromPosition, Vector3 toPosition, float duration)
    {
        this.axis = axis;
        this.fromPosition = fromPosition;
        this.toPosition = toPosition;
        // The floor keeps tick from dividing by zero. With duration 2 and deltaTime 0.5, progress
        // moves by 0.25 per tick.
        this.duration = Mathf.Max(0.001f, duration);
        applyPosition();
    }

    public void startFromTo()
    {
        targetPosition = 1f;
    }

    public void startToFrom()
    {
        targetPosition = 0f;
    }

    public void tick(float deltaTime)
    {
        if (reachedTarget())
        {
            return;
        }

        currentPosition = Mathf.MoveTowards(currentPosition, targetPosition, deltaTime / duration);
        applyPosition();
    }

    public bool reachedTarget()
    {
        // An exact comparison works because MoveTowards returns the target itself once it is
        // within one step.
        return currentPosition == targetPosition;
    }

    private void applyPosition()
    {
        if (axis != null)
        {
            // Without an axis, ticking still advances the saved progress.
            axis.localPosition = Vector3.Lerp(fromPosition, toPosition, Mathfx.Hermite(0f, 1f, currentPosition));
        }
    }
}
