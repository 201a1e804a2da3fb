/*
 * Drives a ride with two mirrored arms: tick animates arm1 and then sets arm2 to the inverse of
 * arm1's local rotation. STARTING lowers the lift while swinging arm1 in a growing sine wind-up,
 * then hands arm1 to a PendulumRotator that spins for the set rounds. After those rounds the
 * rotator is stopped and set to act as a pendulum. Once it has stopped, the lift rises back over 4
 * seconds and the ride enters STOPPING, where guests may leave.
 */
using UnityEngine;

public class TwinHammer : FlatRide
{
    public Transform arm1;
    public Transform arm2;
    public Transform lift;

    /// <summary>
    /// Tripled into the pendulum length of 6 in eventStart.
    /// </summary>
    private float armLength = 2f;

    private int accelerationSpeed = 7;
    private float maxSpeed = 36f;

    private float windUpAngleTarget = 140;
    /// <summary>
    /// startPendulumPosition is a sine phase that advances by 1 / 3.888… per second. Reaching 3π
    /// therefore takes about 36.65 seconds.
    /// </summary>
    private float windUpDuration = 3.8888888f;

    private float liftDuration = 4; // secs
    /// <summary>
    /// Captured in Awake as the lift's resting height. It is the start of the drop and the end of
    /// the rise.
    /// </summary>
    private float liftTopPosition;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);


    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float startPendulumPosition;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float liftPosition;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private PendulumRotator armRotator = new PendulumRotator();

    private enum State { STARTING, RUNNING, SLOWING_DOWN, STOPPING }

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);

        liftTopPosition = lift.localPosition.y;
    }

    public override void eventStart()
    {
        base.eventStart();
        armRotator.Initialize(arm1, accelerationSpeed, maxSpeed, Vector3.right);
        armRotator.setDirection(-1);
        // A rod length of 6 and gravity of 9.81 are handed to the rotator together with 0.6.
        armRotator.setPendulumSettings(armLength * 3, 9.81f, 0.6f);
    }

    public override void onStartRide()
    {
        base.onStartRide();
        currentState = State.STARTING;
        startPendulumPosition = 0;
        liftPosition = 0;
        // Pendulum behaviour stays off until the rounds are done.
        armRotator.setActAsPendulum(false);
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return; // freeze ride in time
        }

        armRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            startPendulumPosition += Time.deltaTime / windUpDuration;
            // The lift eases from its top down to −0.05 over 4 seconds.
            liftPosition = Mathf.Clamp01(liftPosition + Time.deltaTime / liftDuration);
            Vector3 p = lift.localPosition;
            p.y = Mathfx.Hermite(liftTopPosition, -0.05f, liftPosition);
            lift.localPosition = p;
            // The swing amplitude ramps linearly from 0 to 140 degrees across the 3π phase. The
            // angle is sin(phase) × amplitude, so the swings grow on both sides.
            arm1.localRotation = Quaternion.Euler(Mathf.Sin(startPendulumPosition) * Mathf.Lerp(0, windUpAngleTarget, startPendulumPosition / (3 * Mathf.PI)), 0, 0);
            if (startPendulumPosition > 3 * Mathf.PI)
            {
                currentState = State.RUNNING;
                armRotator.start();
                // The rotator takes over at 140 / 3.888… = 36 degrees per second, which equals
                // maxSpeed, so the spin continues without a jump.
                armRotator.setCurrentSpeed(windUpAngleTarget / (float)windUpDuration);
            }
        }
        else if (currentState == State.RUNNING)
        {
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) &&
                armRotator.getCurrentSpeed() <= maxSpeed && armRotator.getRotationsCount() >= roundSettings.value + 0.125f)
            {
                currentState = State.SLOWING_DOWN;
                armRotator.stop();
                armRotator.setActAsPendulum(true);
                triggerDecelerateSound();
                // Resets liftPosition so the rise below starts from 0.
                liftPosition = 0;
            }
        }
        else if (currentState == State.SLOWING_DOWN && armRotator.isStopped())
        {
            liftPosition = Mathf.Clamp01(liftPosition + Time.deltaTime / liftDuration);
            Vector3 p = lift.localPosition;
            p.y = Mathfx.Hermite(0, liftTopPosition, liftPosition);
            lift.localPosition = p;
            if (liftPosition >= 1f)
            {
                currentState = State.STOPPING;
            }
        }

        // Runs every active tick, so arm2 mirrors arm1 in every state.
        arm2.localRotation = Quaternion.Inverse(arm1.localRotation);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
		bool rideIsStopped = (currentState == State.STOPPING && armRotator.isStopped());
        return rideIsStopped;
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (condition == Condition.BROKEN)
            {
                // A control failure multiplies the top speed by six, and returning to any other
                // condition restores it.
                armRotator.setMaxSpeed(maxSpeed * 6);
            }
            else
            {
                armRotator.setMaxSpeed(maxSpeed);
            }
        }
    }
}
