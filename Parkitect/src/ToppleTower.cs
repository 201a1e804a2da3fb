/*
 * Runs a ride that lifts a gondola and spins it while the main axis turns and a tower pendulum
 * swings out to a topple angle, then lowers the gondola once everything settles. eventStart wires
 * up the drivers and subscribes to pendulum state changes for the topple sound, and onStartRide
 * starts the lift and the gondola spin. Each active tick advances all four drivers. It then moves
 * from STARTING to RUNNING when the lift completes, and to STOPPING once enough main rotations are
 * done and the pendulum has stopped.
 */
using UnityEngine;

/// <summary>
/// Tower Topple
/// </summary>
public class ToppleTower : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Pendulum towerPendulum = new Pendulum();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator gondolaRotator = new Rotator();
    
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover gondolaMover = new Mover();

    private int accelerationSpeed = 1;
    private float maxSpeed = 8;

    private int gondolaAccelerationSpeed = 5;
    private float gondolaMaxSpeed = 60;

    private float toppleAngle = 50f;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(1);

    public Transform mainAxis, towerAxis, gondolaAxis;
    public CaldavoEvent toppleRunloopSound;

    protected override void Awake()
    {
        base.Awake();
        this.addAttractionSetting(this.roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();

        this.mainRotator.Initialize(this.mainAxis, this.accelerationSpeed, this.maxSpeed);

        Vector3 gondolaTargetPosition = this.gondolaAxis.localPosition;
        // The lift target keeps x and z and sets local y to 3.8; the mover runs from the position
        // the gondola has when eventStart runs.
        gondolaTargetPosition.y = 3.8f;
        this.gondolaMover.Initialize(this.gondolaAxis, this.gondolaAxis.localPosition, gondolaTargetPosition, 15);

        // The mover and this rotator share gondolaAxis: the mover sets its position and the
        // rotator its rotation.
        this.gondolaRotator.Initialize(this.gondolaAxis, this.gondolaAccelerationSpeed, this.gondolaMaxSpeed);

        this.towerPendulum.Initialize(this.towerAxis, this.toppleAngle, 5f);
        this.towerPendulum.OnStateChanged += this.onToppleStateChanged;
    }

    public override void onStartRide()
    {
        base.onStartRide();
        this.currentState = State.STARTING;
        this.gondolaMover.startFromTo();
        this.gondolaRotator.start();
        this.triggerAccelerateSound(this.mainRotator.axis);
    }

    public override void tick(StationController stationController)
    {
        // A null station controller lets the ride tick; otherwise the ride only moves while the
        // station is ACTIVE.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        this.mainRotator.tick(Time.deltaTime);
        this.gondolaMover.tick(Time.deltaTime);
        this.gondolaRotator.tick(Time.deltaTime);
        this.towerPendulum.tick(Time.deltaTime);


        if (this.currentState == State.STARTING)
        {
            // Main rotation and the topple swing begin only after the gondola reaches its raised
            // position.
            if (this.gondolaMover.reachedTarget())
            {
                this.currentState = State.RUNNING;
                this.mainRotator.start();
                this.towerPendulum.start();
            }
        }
        else if (this.currentState == State.RUNNING)
        {
            // The stop calls repeat every frame until the pendulum reports stopped. Only then, and
            // only without a STUCK breakdown, is the gondola lowered.
            if (this.mainRotator.getRotationsCount() > this.roundSettings.value - 0.33333334f)
            {
                this.towerPendulum.stop();
                this.mainRotator.stop();
                this.gondolaRotator.stop();

                if (this.towerPendulum.isStopped() && !this.triggerIsBroken(BreakReason.STUCK))
                {
                    this.gondolaMover.startToFrom();
                    this.currentState = State.STOPPING;
                    this.triggerDecelerateSound();
                }
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Needs the gondola back at its start position, the gondola spin stopped and the main axis
        // stopped.
        bool shouldLetGuestsOut = this.currentState == State.STOPPING && this.gondolaRotator.isStopped() && this.gondolaMover.reachedTarget() && this.mainRotator.isStopped();
        return shouldLetGuestsOut;
    }

    /// <summary>
    /// Keeps the topple loop sound in step with the pendulum: the sound starts on STARTING and
    /// stops on STOPPING, and other states leave it alone.
    /// </summary>
    private void onToppleStateChanged(Pendulum pendulum)
    {
        switch (pendulum.getState())
        {
            case Pendulum.State.STARTING:
                this.toppleRunloopSound.playFlat(pendulum.axis);
                break;
            case Pendulum.State.STOPPING:
                this.toppleRunloopSound.stop();
                break;
        }
    }
}
