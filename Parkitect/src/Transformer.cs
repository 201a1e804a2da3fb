/// <summary>
/// Animates a flat ride as a per-frame state machine that moves from STARTING through RUNNING and
/// SLOW_DOWN to STOPPING, driving four transforms. The platform turns about its vertical axis, and
/// while it speeds up the spin axis turns the opposite way at three times its speed. The lift post
/// rises and falls, and the flip axis rolls the gondolas. onStartRide resets the state and
/// counters, and tick moves everything only while the station is active. Rounds are counted as
/// flip-axis degrees divided by 360. shouldLetGuestsOut reports true once the platform and spin
/// speeds are zero and the post is back at its bottom.
/// </summary>
public class Transformer : FlatRide
{
    public UnityEngine.Transform platformAxis;
    public UnityEngine.Transform liftAxis;
    public UnityEngine.Transform flipAxis;
    public UnityEngine.Transform spinAxis;
    /// <summary>
    /// Rotate takes degrees, so the platform gains 5 degrees per second each second until it
    /// reaches 25 degrees per second.
    /// </summary>
    private int accelerationSpeed = 5;
    private float maxSpeed = 25;

    /// <summary>
    /// The flip axis accelerates the same way, up to 24 degrees per second.
    /// </summary>
    private int flipAccelerationSpeed = 5;
    private float flipMaxSpeed = 24;

    /// <summary>
    /// Lift travel per second in local units, used both for raising and for lowerLift.
    /// </summary>
    private float liftSpeed = 0.05f;
    /// <summary>
    /// Read in Awake from the lift's starting local y, so the scene's rest pose defines the bottom
    /// of the lift's travel.
    /// </summary>
    private float liftAxisBottomY;
    public float liftAxisTopY = 1.17f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float mainAxisSpeed;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float flipAxisSpeed;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentRotation;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float spinAxisSpeed;

    /// <summary>
    /// Latched true during STOPPING once the spin axis enters its stop window. It is not
    /// serialized, and onStartRide clears it.
    /// </summary>
    private bool stoppingSpinAxis = false;

    private enum State { STARTING, RUNNING, SLOW_DOWN, STOPPING }

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);

        // Captured before any tick can move the lift, so it holds the true rest height.
        liftAxisBottomY = liftAxis.transform.localPosition.y;
    }

    public override void eventStart()
    {
        base.eventStart();
        // A ride restored in RUNNING or SLOW_DOWN gets its post snapped to the top. STARTING
        // raises the post itself, and STOPPING lowers it, so neither needs the snap.
        if (currentState != State.STARTING && currentState != State.STOPPING)
        {
            UnityEngine.Vector3 p = liftAxis.transform.localPosition;
            p.y = liftAxisTopY;
            liftAxis.transform.localPosition = p;
        }
    }

    public override void onStartRide()
    {
        base.onStartRide();
        currentState = State.STARTING;
        currentRotation = 0f;
        stoppingSpinAxis = false;
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return; // freeze ride in time
        }

        // Taken from the speed before this frame's state logic runs. SLOW_DOWN overwrites it with
        // the clamped speed, and it is added to currentRotation at the end.
        float flipAmount = flipAxisSpeed * UnityEngine.Time.deltaTime;

        // Acceleration stops once mainAxisSpeed reaches maxSpeed and may overshoot it by one
        // frame's step. Spin speed is only refreshed while accelerating, so at 25 degrees per
        // second the spin axis holds 75 in the opposite direction.
        if (currentState == State.STARTING || currentState == State.RUNNING || currentState == State.SLOW_DOWN)
        {
            // rotation overall
            if (mainAxisSpeed < maxSpeed)
            {
                mainAxisSpeed += UnityEngine.Time.deltaTime * accelerationSpeed;
                spinAxisSpeed = 3 * mainAxisSpeed; // 3:1 ratio at max speeds
            }
            platformAxis.Rotate(UnityEngine.Vector3.up, mainAxisSpeed * UnityEngine.Time.deltaTime);

            spinAxis.Rotate(UnityEngine.Vector3.up, -spinAxisSpeed * UnityEngine.Time.deltaTime);
        }

        // lowerLift also runs inside the SLOW_DOWN branch once the gondolas are level, so from
        // then on the post drops by two steps per frame.
        if (currentState == State.SLOW_DOWN || currentState == State.STOPPING)
        {
            lowerLift();
        }

        if (currentState == State.STARTING)
        {
            // raise the lift post
            UnityEngine.Vector3 targetPos = liftAxis.transform.localPosition;
            // Once the post reaches or passes liftAxisTopY (it can overshoot by one step), the
            // ride switches to RUNNING.
            if (targetPos.y < liftAxisTopY)
            {
                targetPos.y += liftSpeed * UnityEngine.Time.deltaTime;
                liftAxis.transform.localPosition = targetPos;
            }
            else
            {
                currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            if (flipAxisSpeed < flipMaxSpeed)
            {
                flipAxisSpeed += UnityEngine.Time.deltaTime * flipAccelerationSpeed;
            }
            else
            {
                // Rounds are only checked after the flip axis reaches full speed. For example,
                // with 4 rounds the switch happens at 3.75 × 360 = 1350 accumulated degrees.
                if (currentRotation / 360 >= roundSettings.value - 0.25f)
                {
                    currentState = State.SLOW_DOWN;
                    triggerDecelerateSound();
                }
            }

            // rotation of the gondolas
            flipAxis.Rotate(UnityEngine.Vector3.forward, -flipAmount);
        }
        else if (currentState == State.SLOW_DOWN)
        {
            UnityEngine.Quaternion targetQ = UnityEngine.Quaternion.AngleAxis(0, UnityEngine.Vector3.forward);
            // Quaternion.Angle gives an unsigned 0–180 degree gap to the level pose. Clamping the
            // speed to that gap makes the gondolas slow down as they close in. For example, a
            // speed of 24 with 10 degrees left becomes 10. Max(1, …) keeps at least 1 degree per
            // second so the turn finishes.
            float signedAngle = UnityEngine.Quaternion.Angle(flipAxis.localRotation, targetQ);
            flipAxisSpeed = UnityEngine.Mathf.Min(flipAxisSpeed, signedAngle);
            flipAxis.localRotation = UnityEngine.Quaternion.RotateTowards(flipAxis.localRotation, targetQ, UnityEngine.Mathf.Max(1, flipAxisSpeed) * UnityEngine.Time.deltaTime);
            flipAmount = flipAxisSpeed * UnityEngine.Time.deltaTime;
            if (signedAngle < 1)
            {
                lowerLift();
                // The ride moves on to STOPPING only once the gondolas are within 1 degree of
                // level, the post is below 45% of its travel, and the platform yaw lies between
                // 180 and 270 degrees.
                if (liftAxis.transform.localPosition.y < liftAxisBottomY + (liftAxisTopY - liftAxisBottomY)*0.45f)
                {
                    if (platformAxis.localEulerAngles.y > 180 && platformAxis.localEulerAngles.y < 270)
                    {
                        currentState = State.STOPPING;
                    }
                }
            }
        }
        else if (currentState == State.STOPPING)
        {
            lowerLift();
            float signedAngle;

            UnityEngine.Quaternion targetQ = UnityEngine.Quaternion.AngleAxis(0, UnityEngine.Vector3.up);
            // The platform eases back to zero yaw the same way, so mainAxisSpeed only reaches 0
            // when the platform is exactly home.
            signedAngle = UnityEngine.Quaternion.Angle(platformAxis.localRotation, targetQ);
            mainAxisSpeed = UnityEngine.Mathf.Min(mainAxisSpeed, signedAngle);
            platformAxis.localRotation = UnityEngine.Quaternion.RotateTowards(platformAxis.localRotation, targetQ, UnityEngine.Mathf.Max(1, mainAxisSpeed) * UnityEngine.Time.deltaTime);

            signedAngle = UnityEngine.Quaternion.Angle(spinAxis.localRotation, targetQ);
            // The spin axis keeps turning at three times the platform speed until its yaw passes
            // the 90–120 degree window. From then on it eases to zero and its speed reaches 0 only
            // on arrival.
            if (spinAxis.localEulerAngles.y > 90 && spinAxis.localEulerAngles.y < 120)
            {
                stoppingSpinAxis = true;
            }
            if (stoppingSpinAxis)
            {
                spinAxisSpeed = UnityEngine.Mathf.Min(spinAxisSpeed, signedAngle);
                spinAxis.localRotation = UnityEngine.Quaternion.RotateTowards(spinAxis.localRotation, targetQ, UnityEngine.Mathf.Max(1, spinAxisSpeed) * UnityEngine.Time.deltaTime);
            }
            else
            {
                spinAxisSpeed = 3 * mainAxisSpeed; // 3:1 ratio at max speeds
                spinAxis.Rotate(UnityEngine.Vector3.up, -spinAxisSpeed * UnityEngine.Time.deltaTime);
            }
        }

        // Gondola roll accumulates here in every state. Only RUNNING compares it against the set
        // rounds.
        currentRotation += flipAmount;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // All four conditions must hold: both speeds must reach zero, and the post must sit at or
        // below its captured bottom.
        bool ride_is_stopped = (currentState == State.STOPPING && mainAxisSpeed <= 0.0f && spinAxisSpeed <= 0.0f &&
                                liftAxis.transform.localPosition.y <= liftAxisBottomY);
        return ride_is_stopped;
    }

    private void lowerLift()
    {
        // lower the lift post
        UnityEngine.Vector3 targetPos = liftAxis.transform.localPosition;
        // A step can carry y below the bottom for one frame. The next call snaps it exactly to
        // liftAxisBottomY.
        if (targetPos.y > liftAxisBottomY)
        {
            targetPos.y -= liftSpeed * UnityEngine.Time.deltaTime;
        }
        else
        {
            targetPos.y = liftAxisBottomY;
        }
        liftAxis.transform.localPosition = targetPos;
    }
}
