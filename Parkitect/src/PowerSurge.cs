/*
 * Runs the ride as a three-state machine in tick. onStartRide starts the main axis and raises the
 * arm, and the arm rotator starts only once the raise has finished. After enough arm rotations the
 * arm rotator stops, then the arm lowers and the main axis stops. eventStart must run before the
 * first tick, since it builds the seat spinners and binds the three axes. A control failure raises
 * the rotator speed limits until the condition changes again.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class PowerSurge : FlatRide
{
    public CaldavoEvent armRotatorRunloopSound;
    public CaldavoEvent armRaiserRunloopSound;

    public Transform armRaiseAxis;
    public Transform armRotatorAxis;
    public Transform mainAxis;

    public Transform[] seatSpinnerTransforms;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator armRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween armRaise = new RotateBetween();

    private Quaternion armTargetRotation = Quaternion.Euler(0, 0, -65.0f);

    private int armRotatorAccelerationSpeed = 6;
    private float armRotatorMaxSpeed = 24.0f;

    private int mainRotatorAccelerationSpeed = 6;
    private float mainRotatorMaxSpeed = 72.0f;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

    private SeatSpinner[] seatSpinners;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();

        seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
        for (int i = 0; i < seatSpinnerTransforms.Length; i++)
        {
            seatSpinners[i] = new SeatSpinner(seatSpinnerTransforms[i]);
        }

        armRaise.Initialize(armRaiseAxis, Quaternion.identity, armTargetRotation, 30.0f);
        armRotator.Initialize(armRotatorAxis, armRotatorAccelerationSpeed, armRotatorMaxSpeed, Vector3.right);
        mainRotator.Initialize(mainAxis, mainRotatorAccelerationSpeed, mainRotatorMaxSpeed, Vector3.up);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.STARTING;
        mainRotator.start();
        armRaise.startFromTo();

        armRaiserRunloopSound.playFlat(armRaiseAxis, false);
        triggerAccelerateSound(mainRotator.axis);
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        armRotator.tick(Time.deltaTime);
        armRaise.tick(Time.deltaTime);

        mainRotator.tick(Time.deltaTime);

        // Spinner physics uses a step capped at 0.2 seconds, so one long frame cannot add one huge
        // velocity jump; the axes still get the raw delta.
        float dt = Mathf.Min(Time.deltaTime, 0.2f);
        foreach (var spinner in seatSpinners)
        {
            spinner.update(dt);
        }

        if (currentState == State.STARTING)
        {
            if (armRaise.isStopped())
            {
                currentState = State.RUNNING;
                armRotator.start();

                armRaiserRunloopSound.stop(-1);
                armRotatorRunloopSound.playFlat(armRotatorAxis, false);
            }
        }
        else if (currentState == State.RUNNING)
        {
            // With the default 3 rounds, the arm stops after 3 - 1/3 ≈ 2.67 rotations. The speed
            // check keeps the ride in RUNNING while the arm is above its normal 24, as happens
            // after onConditionChanged tripled the limit to 72.
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && armRotator.getCurrentSpeed() <= armRotatorMaxSpeed &&
                armRotator.getRotationsCount() >= roundSettings.value - 1.0f / 3.0f)
            {
                currentState = State.STOPPING;
                armRotator.stop();
                armRotatorRunloopSound.stop(-1);
            }
        }
        else if (currentState == State.STOPPING)
        {
            // Lowering the arm and stopping the main axis wait for the arm rotator to report
            // stopped. The state stays STOPPING so that shouldLetGuestsOut can detect the end.
            if (armRotator.isStopped() && armRaise.startToFrom())
            {
                mainRotator.stop();
                triggerDecelerateSound();
                armRaiserRunloopSound.playFlat(armRaiseAxis, false);
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Needs STOPPING with the main axis and the arm raise both stopped; the raiser loop sound
        // started on lowering is silenced here.
        bool value = currentState == State.STOPPING && mainRotator.isStopped() && armRaise.isStopped();
        if (value)
        {
            armRaiserRunloopSound.stop(-1);
        }

        return value;
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (condition == Condition.BROKEN)
            {
                // The limits become 72 for the arm and 288 for the main axis; any other condition
                // with this break reason restores 24 and 72.
                armRotator.setMaxSpeed(armRotatorMaxSpeed * 3.0f);
                mainRotator.setMaxSpeed(mainRotatorMaxSpeed * 4.0f);
            }
            else
            {
                armRotator.setMaxSpeed(armRotatorMaxSpeed);
                mainRotator.setMaxSpeed(mainRotatorMaxSpeed);
            }
        }
    }

    private class SeatSpinner
    {
        private float angularVelocity;
        private Transform seatSpinnerTransform;
        /// <summary>
        /// Random per seat: length 0.6 to 0.9 and friction 0.3 to 0.6, so the seats swing out of
        /// step.
        /// </summary>
        private float armLength = UnityEngine.Random.Range(0.2f, 0.3f) * 3.0f;
        private float angularFriction = UnityEngine.Random.Range(0.3f, 0.6f);

        public SeatSpinner(Transform seatSpinnerTransform)
        {
            this.seatSpinnerTransform = seatSpinnerTransform;
        }

        public void update(float dt)
        {
            // Angle of the seat's right axis above the horizontal. Flat gives dot 0 and angle 0,
            // so no pull; tilted up 30 degrees gives dot 0.5 and angle about 0.52 rad.
            float angle = Mathf.PI / 2.0f -
                          Mathf.Acos(Vector3.Dot(seatSpinnerTransform.right, Vector3.up));
            // Pendulum pull: at 0.52 rad and length 0.75 it is -9.8*0.5/0.75 ≈ -6.5 rad/s².
            // Friction trims velocity before the pull is added, and the step is applied to local z
            // in degrees.
            float angularAcceleration = -9.8f * Mathf.Sin(angle) / armLength;
            angularVelocity -= angularVelocity * angularFriction * dt;
            angularVelocity += angularAcceleration * dt;
            Vector3 euler = seatSpinnerTransform.localEulerAngles;
            euler.z += angularVelocity * dt * Mathf.Rad2Deg;
            seatSpinnerTransform.localEulerAngles = euler;
        }
    }

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }
}
