/*
 * Runs a ride whose arm tilts up, spins, then tilts back down, while a seat assembly turns and
 * free-hanging seats swing under a damped pendulum model. Awake registers the rounds setting,
 * eventStart builds the tilt, arm and seat drivers plus one SeatSpinner per configured transform,
 * and onStartRide begins the tilt. Each active tick advances every driver, then steps a state
 * machine from STARTING through RUNNING and SLOWING_DOWN to STOPPING. shouldLetGuestsOut opens the
 * ride once the arm has tilted back down. While a control failure has the ride broken,
 * onConditionChanged doubles both top speeds.
 */
using System;
using UnityEngine;

/// <summary>
/// TopScan
/// </summary>
public class TopScan : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        SLOWING_DOWN,
        STOPPING,
    }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween armTilt = new RotateBetween();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator armRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator seatRotator = new Rotator();

    /// <summary>
    /// Default of 4 rounds; RUNNING ends at 3.5 arm rotations (4 - 0.5).
    /// </summary>
    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);

    private int accelerationSpeed = 8;
    private float maxSpeed = 45f;

    private int seatAccelerationSpeed = 5;
    private float seatMaxSpeed = 60;

    public Transform tiltAxis, armAxis, seatAxis;
    public Transform[] seatSpinnerTransforms;

    /// <summary>
    /// Filled in eventStart; tick loops over it, so eventStart has to run before the first tick.
    /// </summary>
    private SeatSpinner[] seatSpinners;

    public CaldavoEvent raiseRunloopSound;
    public CaldavoEvent lowerRunloopSound;
    public CaldavoEvent rotateRunloopSound;

    protected override void Awake()
    {
        base.Awake();
        this.addAttractionSetting(this.roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();

        this.seatSpinners = new SeatSpinner[this.seatSpinnerTransforms.Length];

        for (int i = 0; i < this.seatSpinners.Length; i++)
        {
            this.seatSpinners[i] = new SeatSpinner(this.seatSpinnerTransforms[i]);
        }

        // The tilt swings between the rest pose and -30 degrees around X; startFromTo raises the
        // arm and startToFrom lowers it.
        this.armTilt.Initialize(this.tiltAxis, Quaternion.identity, Quaternion.Euler(-30, 0, 0), 20);
        this.armRotator.Initialize(this.armAxis, this.accelerationSpeed, this.maxSpeed);
        this.seatRotator.Initialize(this.seatAxis, this.seatAccelerationSpeed, this.seatMaxSpeed);
    }

    public override void onStartRide()
    {
        base.onStartRide();
        this.currentState = State.STARTING;
        this.armTilt.startFromTo();
        this.raiseRunloopSound.playFlat(this.tiltAxis);
    }

    public override void tick(StationController stationController)
    {
        // A null station controller lets the ride tick; otherwise the ride only moves while the
        // station is ACTIVE.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // All drivers advance every frame whatever the state; the state machine below only starts
        // and stops them.
        this.armTilt.tick(Time.deltaTime);
        this.armRotator.tick(Time.deltaTime);
        this.seatRotator.tick(Time.deltaTime);

        // The seat swing uses a step capped at 0.2 s, so one long frame cannot push a very large
        // velocity change into a seat.
        float dt = Mathf.Min(Time.deltaTime, 0.2f);
        foreach (SeatSpinner seatSpinner in this.seatSpinners)
        {
            seatSpinner.update(dt);
        }


        if (this.currentState == State.STARTING)
        {
            // Seats start spinning halfway through the tilt; the isStopped check limits the start
            // call to frames where the seat rotator reports stopped.
            if (this.armTilt.currentPosition > 0.5f && this.seatRotator.isStopped())
            {
                this.seatRotator.start();
                this.triggerAccelerateSound(this.armRotator.axis);
            }
            // Arm rotation waits for the tilt to finish, and the raise loop sound is swapped for
            // the rotation loop at that moment.
            if (this.armTilt.isStopped())
            {
                this.raiseRunloopSound.stop();
                this.rotateRunloopSound.playFlat(this.armAxis);
                this.currentState = State.RUNNING;
                this.armRotator.start();
            }
        }
        else if (this.currentState == State.RUNNING)
        {
            // With 4 rounds, stop is requested once 3.5 rotations are done, but only while arm
            // speed is at or below the normal 45, so an arm overspeeding under a control failure
            // keeps going. A true triggerIsBroken result also skips the stop for this frame.
            if (!this.triggerIsBroken(BreakReason.CONTROL_FAILURE) && this.armRotator.getCurrentSpeed() <= this.maxSpeed && this.armRotator.getRotationsCount() >= this.roundSettings.value - 0.5f)
            {
                this.currentState = State.SLOWING_DOWN;
                this.seatRotator.stop();
                this.armRotator.stop();
                this.rotateRunloopSound.stop();
                this.triggerDecelerateSound();
            }
        }
        else if (this.currentState == State.SLOWING_DOWN)
        {
            // Lowering waits until both arm and seats report stopped and no STUCK breakdown is
            // triggered.
            if (!this.triggerIsBroken(BreakReason.STUCK) && this.armRotator.isStopped() && this.seatRotator.isStopped())
            {
                this.currentState = State.STOPPING;
                this.lowerRunloopSound.playFlat(this.tiltAxis);
                this.armTilt.startToFrom();
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Opening waits for the lowering tilt to finish; the lower loop sound is stopped as soon
        // as this check passes.
        bool shouldLetGuestsOut = this.currentState == State.STOPPING && this.armTilt.isStopped();
        if (shouldLetGuestsOut)
        {
            this.lowerRunloopSound.stop();
        }
        return shouldLetGuestsOut;
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        // Only control failures change speeds: broken doubles them to 90 and 120, and any other
        // condition restores 45 and 60.
        if (this.breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (this.condition == Condition.BROKEN)
            {
                this.armRotator.setMaxSpeed(this.maxSpeed * 2);
                this.seatRotator.setMaxSpeed(this.seatMaxSpeed * 2);
            }
            else
            {
                this.armRotator.setMaxSpeed(this.maxSpeed);
                this.seatRotator.setMaxSpeed(this.seatMaxSpeed);
            }
        }
    }

    /// <summary>
    /// A swinging seat driven by a damped pendulum; each instance draws its own arm length (0.9 to
    /// 1.5) and friction (0.2 to 0.5), so the seats swing out of step.
    /// </summary>
    class SeatSpinner
    {
        private float angularVelocity;
        private float armLength = UnityEngine.Random.Range(0.3f, 0.5f) * 3;
        private float angularFriction = UnityEngine.Random.Range(0.2f, 0.5f);
        private Transform seatSpinnerTransform;

        public SeatSpinner(Transform seatSpinnerTransform)
        {
            this.seatSpinnerTransform = seatSpinnerTransform;
        }

        public void update(float dt)
        {
            // Angle between the seat's right axis and the horizontal, found as 90 degrees minus
            // the acos of its vertical component. Example: right tilted 30 degrees up gives dot
            // 0.5, acos 60 degrees, angleToFloor 30 degrees.
            float angleToFloor = 90 * Mathf.Deg2Rad - Mathf.Acos(Vector3.Dot(seatSpinnerTransform.right, Vector3.up));
            // The gravity term pulls the seat back toward level: for 30 degrees and arm 1.2, -9.8
            // * 0.5 / 1.2 is about -4.08 rad/s squared.
            float spinnerAcceleration = -9.8f * Mathf.Sin(angleToFloor) / this.armLength;

            // Friction removes a share of the velocity each step before gravity is added, so
            // swings die out over time.
            this.angularVelocity -= this.angularVelocity * this.angularFriction * dt;
            this.angularVelocity += spinnerAcceleration * dt;

            Vector3 euler = this.seatSpinnerTransform.localEulerAngles;
            // Velocity is kept in radians per second and converted to degrees for the local Z
            // angle.
            euler.z += this.angularVelocity * dt * Mathf.Rad2Deg;
            this.seatSpinnerTransform.localEulerAngles = euler;
        }
    }
}
