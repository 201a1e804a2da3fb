using UnityEngine;

/// <summary>
/// Turns a transform of a flat ride between two local rotations ("from" and "to") over a given time, easing in and out.
/// Its progress is saved with the ride; Initialize() hooks it up to the transform again after loading.
/// </summary>
public class RotateBetween : SerializedRawObject
{
    public Transform axis { get; private set; }

    private Quaternion fromRotation;

    private Quaternion toRotation;

    private float duration = 1f;

    /// <summary>
    /// Progress from "from" (0) to "to" (1).
    /// </summary>
    [Serialized]
    public float currentPosition { get; private set; }

    // where the transform is heading: 0 = from, 1 = to
    [Serialized]
    private float targetPosition;

    public void Initialize(Transform axis, Quaternion fromRotation, Quaternion toRotation, float duration)
    {
        this.axis = axis;
        this.fromRotation = fromRotation;
        this.toRotation = toRotation;
        // Clamped so tick never divides by zero.
        this.duration = Mathf.Max(0.001f, duration);
        // Puts the transform at the saved progress right away.
        applyRotation();
    }

    /// <summary>
    /// Starts turning towards "to"; false if it's already there or on its way.
    /// </summary>
    public bool startFromTo()
    {
        // An exact comparison works because targetPosition is only ever 0 or 1.
        if (targetPosition == 1f)
        {
            return false;
        }

        targetPosition = 1f;
        return true;
    }

    /// <summary>
    /// Starts turning back towards "from"; false if it's already there or on its way.
    /// </summary>
    public bool startToFrom()
    {
        if (targetPosition == 0f)
        {
            return false;
        }

        targetPosition = 0f;
        return true;
    }

    public void tick(float deltaTime)
    {
        if (isStopped())
        {
            return;
        }

        // Progress is linear, so a full sweep takes duration seconds. Reversing midway turns back
        // from the current point. MoveTowards lands exactly on the target, so isStopped becomes
        // true.
        currentPosition = Mathf.MoveTowards(currentPosition, targetPosition, deltaTime / duration);
        applyRotation();
    }

    public bool isStopped()
    {
        return currentPosition == targetPosition;
    }

    /// <summary>
    /// How far the transform has turned from "from" towards "to" (0..1, eased).
    /// </summary>
    public float getNormalizedPosition()
    {
        // Hermite eases the start and end, so the transform turns slower near 0 and 1 for the same
        // linear progress.
        return Mathfx.Hermite(0f, 1f, currentPosition);
    }

    private void applyRotation()
    {
        // axis is null until Initialize is called.
        if (axis != null)
        {
            axis.localRotation = Quaternion.Slerp(fromRotation, toRotation, getNormalizedPosition());
        }
    }
}
