/*
 * Animates a wave swinger as a seven-state sequence. The first raiser lifts, then the second lifts
 * while the raiser rotator accelerates, and the tilter tips once full speed is reached. After the
 * set rounds the tilter returns and the rotator brakes, and then the two raisers lower in reverse
 * order before STOPPING. The rotator, both Movers and the RotateBetween are ticked on every active
 * frame, while the state machine only starts them and polls for completion. The main axis yaw
 * follows the raiser, and chair swing-out angles are derived from the rotator's speed.
 */
using UnityEngine;

public class WaveSwinger : FlatRide
{
    public Transform mainAxis;
    public Transform raiser1Axis;
    public Transform raiser2Axis;
    public Transform tilterAxis;
    public Transform[] innerChairs;
    public Transform[] outerChairs;

    public CaldavoEvent lowerSound;
    public CaldavoEvent raiseSound;

    /// <summary>
    /// Used only to size the chair swing-out angles for the inner and outer rings.
    /// </summary>
    private float innerRadius = 4.5f;
    private float outerRadius = 6.0f;

    private int accelerationSpeed = 3;
    private float maxSpeed = 90f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(8);

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator raiserRotator = new Rotator();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover raiser1Mover = new Mover();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover raiser2Mover = new Mover();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween tilter = new RotateBetween();

    private enum State { RAISING1, ACCELERATING, RUNNING, DECELERATING, LOWERING1, LOWERING2, STOPPING }

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();
        // The raiser rotator gets half the listed figures, so it accelerates at 1.5 up to a top
        // speed of 45.
        raiserRotator.Initialize(raiser1Axis, accelerationSpeed * 0.5f, maxSpeed * 0.5f);
        raiserRotator.setDirection(-1);

        Vector3 targetPosition = raiser1Axis.localPosition;
        targetPosition.y += 0.6f;
        // Each raiser moves between its rest position and a point 0.6 higher.
        raiser1Mover.Initialize(raiser1Axis, raiser1Axis.localPosition, targetPosition, 8);

        targetPosition = raiser2Axis.localPosition;
        targetPosition.y += 0.6f;
        raiser2Mover.Initialize(raiser2Axis, raiser2Axis.localPosition, targetPosition, 10);

        // The tilter moves between level and 10 degrees about x.
        tilter.Initialize(tilterAxis, Quaternion.Euler(0, 0, 0), Quaternion.Euler(10, 0, 0), 5);
    }

    public override void onStartRide()
    {
        base.onStartRide();
        currentState = State.RAISING1;
        raiserRotator.start();
        raiser1Mover.startFromTo();
        raiseSound.playFlat(transform, false);
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return; // freeze ride in time
        }

        raiserRotator.tick(Time.deltaTime);
        tilter.tick(Time.deltaTime);
        raiser1Mover.tick(Time.deltaTime);
        raiser2Mover.tick(Time.deltaTime);

        Vector3 rot = mainAxis.localEulerAngles;
        // The main axis turns the opposite way at three times the raiser yaw. For example, a
        // raiser yaw of 20 gives −60.
        rot.y = -raiser1Axis.localEulerAngles.y * 3;
        mainAxis.localEulerAngles = rot;

        if (currentState == State.RAISING1)
        {
            if (raiser1Mover.reachedTarget())
            {
                currentState = State.ACCELERATING;
                raiser2Mover.startFromTo();
            }
        }
        else if (currentState == State.ACCELERATING)
        {
            if (raiserRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
                tilter.startFromTo();
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Rounds are counted on the raiser, which needs half the set value, for example 4
            // completed turns with 8 rounds. The main axis turns three times per raiser turn.
            if (raiserRotator.getCompletedRotationsCount() >= roundSettings.value / 2)
            {
                currentState = State.DECELERATING;
                raiserRotator.stop();
                tilter.startToFrom();
            }
        }
        else if (currentState == State.DECELERATING)
        {
            // Lowering begins once speed has fallen to half the maximum. While the ride is broken
            // as STUCK, it stays in DECELERATING.
            if (raiserRotator.getCurrentSpeed() <= raiserRotator.getMaxSpeed() * 0.5f && (!triggerIsBroken(BreakReason.STUCK)))
            {
                currentState = State.LOWERING1;
                raiser1Mover.startToFrom();
                lowerSound.playFlat(transform, false);
                triggerDecelerateSound();
            }
        }
        else if (currentState == State.LOWERING1)
        {
            if (raiser1Mover.reachedTarget())
            {
                currentState = State.LOWERING2;
                raiser2Mover.startToFrom();
            }
        }
        else if (currentState == State.LOWERING2)
        {
            if (raiser2Mover.reachedTarget())
            {
                currentState = State.STOPPING;
            }
        }

        // The swing grows with radius × (2 × speed in radians)² × 3.25 and is capped at 90
        // degrees. At a speed of 45, 2 × 45 degrees is 1.571 radians, which squared is 2.467. That
        // gives 4.5 × 2.467 × 3.25 ≈ 36 degrees for the inner chairs.
        float angle = Mathf.Min(90, innerRadius * Mathf.Pow(raiserRotator.getCurrentSpeed() * 2 * Mathf.Deg2Rad, 2) * 3.25f);
        foreach (Transform chair in innerChairs)
        {
            Vector3 euler = chair.localEulerAngles;
            euler.z = -angle;
            chair.localEulerAngles = euler;
        }

        // With the same speed and the outer radius of 6, the outer chairs tilt to about 48
        // degrees.
        angle = Mathf.Min(90, outerRadius * Mathf.Pow(raiserRotator.getCurrentSpeed() * 2 * Mathf.Deg2Rad, 2) * 3.25f);
        foreach (Transform chair in outerChairs)
        {
            Vector3 euler = chair.localEulerAngles;
            euler.z = -angle;
            chair.localEulerAngles = euler;
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Guests may leave only after both raisers are down and the rotator has stopped.
        bool rideHasStopped = (currentState == State.STOPPING && raiserRotator.isStopped());
        return rideHasStopped;
    }
}
