/*
 * Runs an arm-and-seat ride through three states in tick. First a timed wind-up swings the arm
 * back and forth with growing reach, and the arm then spins for the set number of rounds. On
 * stopping, the arm is switched to pendulum mode while the seat axis slows and the ramp closes.
 * eventStart must run before tick to build the seat spinners and bind both rotators, and
 * onStartRide resets the state and opens the ramp. A control failure raises both speed limits
 * fourfold until the condition changes back.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class StarShape : FlatRide
{
    public Transform armAxis;
    public Transform seatAxis;

    public Transform[] seatSpinnerTransforms;

    [NonSerialized]
    public static readonly int animationParamOpenRamp = Animator.StringToHash("OpenRamp");
    
    public CaldavoEvent closePlatformSound;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private PendulumRotator armRotator = new PendulumRotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator seatRotator = new Rotator();

    private int accelerationSpeed = 5;
    private float maxSpeed = 50.0f;

    private int seatAccelerationSpeed = 5;
    private float seatMaxSpeed = 30.0f;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float startPendulumPosition;

    /// <summary>
    /// startPendulumPosition gains one radian per windUpDuration seconds, so the full 2π takes
    /// about 18.8 seconds.
    /// </summary>
    private float windUpDuration = 3.0f;
    private float windUpAngleTarget = 100.0f;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(5);

    private Animator animator;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);

        animator = GetComponent<Animator>();
    }

    private SeatSpinner[] seatSpinners;

    public override void eventStart()
    {
        base.eventStart();

        seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
        for (int i = 0; i < seatSpinnerTransforms.Length; i++)
        {
            seatSpinners[i] = new SeatSpinner(seatSpinnerTransforms[i]);
        }

        armRotator.Initialize(armAxis, accelerationSpeed, maxSpeed, Vector3.forward);
        armRotator.setPendulumSettings(3.25f * 3, 9.81f, 0.3f);
        seatRotator.Initialize(seatAxis, seatAccelerationSpeed, seatMaxSpeed);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.STARTING;
        startPendulumPosition = 0;

        seatRotator.start();
        armRotator.setActAsPendulum(false);

        animator.SetBool(animationParamOpenRamp, true);

        triggerAccelerateSound(armRotator.axis);
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        armRotator.tick(Time.deltaTime);
        seatRotator.tick(Time.deltaTime);

        float dt = Mathf.Min(Time.deltaTime, 0.2f);
        foreach (var spinner in seatSpinners)
        {
            spinner.update(dt);
        }

        if (currentState == State.STARTING)
        {
            // The amplitude grows linearly from 0 to 100 degrees over the wind-up. At π/2 the arm
            // sits at 25 degrees, at 3π/2 at -75 degrees, and it ends near 0 at 2π.
            startPendulumPosition += Time.deltaTime / windUpDuration;

            Vector3 euler = armAxis.localEulerAngles;
            euler.z = Mathf.Sin(startPendulumPosition) *
                      Mathf.Lerp(0.0f, windUpAngleTarget, startPendulumPosition / (2.0f * Mathf.PI));
            armAxis.localEulerAngles = euler;

            if (startPendulumPosition > 2.0f * Mathf.PI)
            {
                currentState = State.RUNNING;
                armRotator.start();
                // Hands over to the rotator at 100/3 ≈ 33.3, the wind-up target divided by its
                // duration.
                armRotator.setCurrentSpeed(windUpAngleTarget / windUpDuration);
            }
        }
        else if (currentState == State.RUNNING)
        {
            // With the default 5 rounds, the arm stops after 5 - 1/3 ≈ 4.67 rotations, and only
            // while its speed is within the normal limit of 50.
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && armRotator.getCurrentSpeed() <= maxSpeed &&
                armRotator.getRotationsCount() >= roundSettings.value - 1.0f / 3.0f)
            {
                currentState = State.STOPPING;
                seatRotator.stop();
                armRotator.stop();
                armRotator.setActAsPendulum(true);

                triggerDecelerateSound();
            }
        }
        else if (currentState == State.STOPPING)
        {
            if (seatRotator.isStopped())
            {
                // The bool guard makes the ramp close and its sound play once, on the first tick
                // the seats are stopped.
                if (animator.GetBool(animationParamOpenRamp))
                {
                    animator.SetBool(animationParamOpenRamp, false);
                    closePlatformSound.playFlat(transform, false);
                }
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // The ramp state is not checked; guests leave once both rotators report stopped in
        // STOPPING.
        bool val = currentState == State.STOPPING && armRotator.isStopped() && seatRotator.isStopped();
        return val;
    }

    private class SeatSpinner
    {
        private float angularVelocity;
        private Transform seatSpinnerTransform;
        private float armLength = UnityEngine.Random.Range(0.2f, 0.3f) * 3.0f;
        /// <summary>
        /// Random per seat: length 0.6 to 0.9 and friction 0.2 to 0.5.
        /// </summary>
        private float angularFriction = UnityEngine.Random.Range(0.2f, 0.5f);

        public SeatSpinner(Transform seatSpinnerTransform)
        {
            this.seatSpinnerTransform = seatSpinnerTransform;
        }

        public void update(float dt)
        {
            // Angle of the seat's right axis above the horizontal. At 30 degrees with length 0.75
            // the pull is -9.8*0.5/0.75 ≈ -6.5 rad/s², and friction trims velocity before the pull
            // is added.
            float angle = Mathf.PI / 2.0f -
                          Mathf.Acos(Vector3.Dot(seatSpinnerTransform.right, Vector3.up));
            float angularAcceleration = -9.8f * Mathf.Sin(angle) / armLength;
            angularVelocity -= angularVelocity * angularFriction * dt;
            angularVelocity += angularAcceleration * dt;
            Vector3 euler = seatSpinnerTransform.localEulerAngles;
            euler.z += angularVelocity * dt * Mathf.Rad2Deg;
            seatSpinnerTransform.localEulerAngles = euler;
        }
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (condition == Condition.BROKEN)
            {
                // The limits become 200 for the arm and 120 for the seats. The RUNNING check then
                // keeps the ride going until the arm is back at 50 or less.
                armRotator.setMaxSpeed(maxSpeed * 4.0f);
                seatRotator.setMaxSpeed(seatMaxSpeed * 4.0f);
            }
            else
            {
                armRotator.setMaxSpeed(maxSpeed);
                seatRotator.setMaxSpeed(seatMaxSpeed);
            }
        }
    }

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }
}
