using UnityEngine;

/// <summary>
/// Spins a transform of a flat ride around an axis over game time: start() accelerates it to its maximum speed,
/// stop() brakes it so that it comes to rest in its initial orientation again (after whole turns), pause() brakes it
/// to a standstill wherever it is. Speeds are in degrees per second, accelerations in degrees per second squared.
/// Its motion is saved with the ride; Initialize() hooks it up to the transform again after loading.
/// </summary>
public class Rotator : SerializedRawObject
{
    /// <summary>
    /// STARTING accelerates and becomes RUNNING. STOPPING ends in STOPPED at the rest position.
    /// PAUSING only brakes to speed 0 and stays PAUSING, so tick keeps running and start() resumes
    /// from there.
    /// </summary>
    public enum State
    {
        STOPPED,
        STARTING,
        RUNNING,
        PAUSING,
        STOPPING
    }

    public delegate void OnStateChangedHandler(Rotator rotator);

    public event OnStateChangedHandler OnStateChanged;

    public Transform axis { get; private set; }

    private Vector3 rotationAxis = Vector3.up;

    private float accelerationSpeed;

    private float maxSpeed;

    // the orientation the rotation angle counts from; stop() comes to rest here
    private Quaternion initialRotation = Quaternion.identity;

    private float minRotationSpeedPercent = 0.1f;

    [Serialized]
    protected State state = State.STOPPED;

    [Serialized]
    protected float currentSpeed;

    [Serialized]
    protected int direction = 1;

    // current angle from the initial orientation, kept within [0, 360)
    [Serialized]
    protected float angle;

    // degrees turned since the rotator was started
    [Serialized]
    private float rotatedDegrees;

    public void Initialize(Transform axis, float accelerationSpeed, float maxSpeed)
    {
        Initialize(axis, accelerationSpeed, maxSpeed, Vector3.up);
    }

    public void Initialize(Transform axis, float accelerationSpeed, float maxSpeed, Vector3 rotationAxis)
    {
        this.axis = axis;
        this.accelerationSpeed = accelerationSpeed;
        this.maxSpeed = maxSpeed;
        this.rotationAxis = rotationAxis;
        // The current local rotation becomes the rest orientation, and a saved angle is applied on
        // top of it.
        initialRotation = axis.localRotation;
        applyRotation();
    }

    /// <summary>
    /// Sets the orientation the rotator starts from and comes to rest at, and turns the transform there.
    /// </summary>
    public void setInitialRotation(Quaternion initialRotation)
    {
        this.initialRotation = initialRotation;
        applyRotation();
    }

    /// <summary>
    /// Makes the given orientation the one the rotator comes to rest at, keeping its current orientation.
    /// </summary>
    public void resetInitialRotation(Quaternion initialRotation)
    {
        Quaternion current = getCurrentRotation();
        this.initialRotation = initialRotation;
        // angle becomes the signed turn about rotationAxis from the new rest orientation to the
        // current one, so -90 is stored as 270. The transform itself does not move.
        Quaternion difference = Quaternion.Inverse(initialRotation) * current;
        float differenceAngle;
        Vector3 differenceAxis;
        difference.ToAngleAxis(out differenceAngle, out differenceAxis);
        if (Vector3.Dot(differenceAxis, rotationAxis) < 0f)
        {
            differenceAngle = -differenceAngle;
        }

        angle = Mathf.Repeat(differenceAngle, 360f);
    }

    public void resetRotations()
    {
        rotatedDegrees = 0f;
    }

    public void start()
    {
        if (state == State.STARTING || state == State.RUNNING)
        {
            return;
        }

        // The turn count restarts only from a full stop. Resuming from pausing or stopping keeps
        // counting.
        if (state == State.STOPPED)
        {
            rotatedDegrees = 0f;
        }

        changeState(State.STARTING);
    }

    public void stop()
    {
        if (state == State.STOPPED || state == State.STOPPING)
        {
            return;
        }

        changeState(State.STOPPING);
    }

    public void pause()
    {
        if (state == State.STOPPED || state == State.PAUSING)
        {
            return;
        }

        changeState(State.PAUSING);
    }

    public virtual void tick(float deltaTime)
    {
        if (state == State.STOPPED || axis == null)
        {
            return;
        }

        updateSpeed(deltaTime);
        rotate(direction * currentSpeed * deltaTime);
    }

    public void setMaxSpeed(float maxSpeed)
    {
        this.maxSpeed = maxSpeed;
        // Raising the limit while running accelerates again. A lower limit is reached by RUNNING
        // easing down.
        if (state == State.RUNNING && currentSpeed < maxSpeed)
        {
            changeState(State.STARTING);
        }
    }

    public float getMaxSpeed()
    {
        return maxSpeed;
    }

    public float getCurrentSpeed()
    {
        return currentSpeed;
    }

    public void setDirection(int direction)
    {
        // Any value maps to -1 or 1, and 0 counts as forward.
        this.direction = direction < 0 ? -1 : 1;
    }

    public int getDirection()
    {
        return direction;
    }

    /// <summary>
    /// The slowest speed, as a part of the maximum speed, at which the rotator creeps to its rest position when stopping.
    /// </summary>
    public void setMinRotationSpeedPercent(float minRotationSpeedPercent)
    {
        this.minRotationSpeedPercent = minRotationSpeedPercent;
    }

    public bool reachedFullSpeed()
    {
        return (state == State.STARTING || state == State.RUNNING) && currentSpeed >= maxSpeed - 0.001f;
    }

    public bool isStopped()
    {
        return state == State.STOPPED;
    }

    public State getState()
    {
        return state;
    }

    /// <summary>
    /// Turns since the rotator was started (or its count was reset), including the current part of a turn.
    /// </summary>
    public float getRotationsCount()
    {
        return rotatedDegrees / 360f;
    }

    public int getCompletedRotationsCount()
    {
        return Mathf.FloorToInt(rotatedDegrees / 360f);
    }

    protected void changeState(State newState)
    {
        // OnStateChanged fires only on a real change.
        if (state == newState)
        {
            return;
        }

        state = newState;
        if (OnStateChanged != null)
        {
            OnStateChanged(this);
        }
    }

    private void updateSpeed(float deltaTime)
    {
        switch (state)
        {
            case State.STARTING:
                currentSpeed = Mathf.Min(maxSpeed, currentSpeed + accelerationSpeed * deltaTime);
                if (currentSpeed >= maxSpeed)
                {
                    changeState(State.RUNNING);
                }
                break;
            case State.RUNNING:
                currentSpeed = Mathf.MoveTowards(currentSpeed, maxSpeed, accelerationSpeed * deltaTime);
                break;
            case State.PAUSING:
                currentSpeed = Mathf.Max(0f, currentSpeed - accelerationSpeed * deltaTime);
                break;
            case State.STOPPING:
                updateStoppingSpeed(deltaTime);
                break;
        }
    }

    // brakes towards the next rest position ahead: as fast as it can still stop there, but not slower than the
    // minimum speed; reaching the rest position stops it there
    private void updateStoppingSpeed(float deltaTime)
    {
        float remaining = getDegreesToRestPosition();
        // Never slower than 0.5 degrees per second. With maxSpeed 100 and the default 0.1, the
        // floor is 10.
        float minSpeed = Mathf.Max(0.5f, maxSpeed * minRotationSpeedPercent);
        // The braking distance is v²/2a, so 90 degrees per second at 30 degrees per second squared
        // needs 135 degrees. The Max guards against zero acceleration.
        float brakingDistance = currentSpeed * currentSpeed / (2f * Mathf.Max(0.001f, accelerationSpeed));

        // Too fast to stop at this rest position, so slow down, no lower than minSpeed, and pass
        // it to stop one turn later.
        if (brakingDistance > remaining + 0.01f && currentSpeed > minSpeed)
        {
            // can't stop at this rest position any more, stop at a later one
            currentSpeed = Mathf.Max(minSpeed, currentSpeed - accelerationSpeed * deltaTime);
            return;
        }

        // The speed from which steady braking reaches zero exactly after the remaining degrees.
        float brakingSpeed = Mathf.Sqrt(2f * accelerationSpeed * remaining);
        // minSpeed wins over brakingSpeed, so the last degrees are crossed at minSpeed instead of
        // slowing to a crawl.
        currentSpeed = Mathf.Max(Mathf.Min(currentSpeed, brakingSpeed), minSpeed);
        // The last step turns exactly the remaining degrees instead of overshooting, then stops.
        if (currentSpeed * deltaTime >= remaining)
        {
            rotate(direction * remaining);
            currentSpeed = 0f;
            changeState(State.STOPPED);
        }
    }

    // how far the rotator has to turn on in its direction to be in its initial orientation again
    private float getDegreesToRestPosition()
    {
        // Within 0.001 degrees of the rest position counts as being there.
        if (angle < 0.001f || angle > 359.999f)
        {
            return 0f;
        }

        // Going forward, an angle of 300 leaves 60 degrees. Going backward, it leaves 300.
        return direction > 0 ? 360f - angle : angle;
    }

    protected void rotate(float degrees)
    {
        // angle wraps into [0, 360), while rotatedDegrees grows by the absolute turn in either
        // direction.
        angle = Mathf.Repeat(angle + degrees, 360f);
        rotatedDegrees += Mathf.Abs(degrees);
        applyRotation();
    }

    private Quaternion getCurrentRotation()
    {
        return initialRotation * Quaternion.AngleAxis(angle, rotationAxis);
    }

    private void applyRotation()
    {
        if (axis != null)
        {
            axis.localRotation = getCurrentRotation();
        }
    }
}
