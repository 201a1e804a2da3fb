/*
 * Spins a main axis through a Rotator for a set number of rounds while swinging the arms up and
 * down in proportion to the current speed. tick moves through three states. It leaves STARTING
 * once the rotator reaches full speed, and calls stop once the rotation count is within half a
 * round of the rounds setting. shouldLetGuestsOut then reports the end once the rotator has
 * stopped. eventStart must bind the rotator before onStartRide starts it.
 */
using UnityEngine;

public class Jumper : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }

    public Transform mainAxis;
    public Transform[] arms;

    private int accelerationSpeed = 10;
    private float maxSpeed = 55f;
    private float armRaiseAngle = -42f;

    /// <summary>
    /// Current speed as a share of max speed; jumpArms scales the arm angle by it.
    /// </summary>
    private float jumpPercent;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(12);

    protected override void Awake()
    {
        base.Awake();

        this.addAttractionSetting(roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();

        this.mainRotator.Initialize(mainAxis, this.accelerationSpeed, this.maxSpeed);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        this.currentState = State.STARTING;
        this.mainRotator.start();
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }
        mainRotator.tick(Time.deltaTime);

        this.jumpPercent = mainRotator.getCurrentSpeed() / mainRotator.getMaxSpeed();
        this.jumpArms();

        if (this.currentState == State.STARTING)
        {
            if (mainRotator.reachedFullSpeed())
            {
                this.currentState = State.RUNNING;
            }
        }
        else if (this.currentState == State.RUNNING)
        {
            // Example: with 12 rounds, stop is called at 11.5 rotations.
            if (this.mainRotator.getRotationsCount() >= this.roundSettings.value - 0.5f)
            {
                this.mainRotator.stop();
                this.triggerDecelerateSound();
                this.currentState = State.STOPPING;
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool result = this.currentState == State.STOPPING && this.mainRotator.isStopped();
        if (result)
        {
            // Drops the arms back to rest when the ride ends.
            this.jumpPercent = 0f;
            this.jumpArms();
        }

        return result;
    }

    private void jumpArms()
    {
        for (int i = 0; i < this.arms.Length; i++)
        {
            Transform arm = this.arms[i];
            Vector3 localEulerAngles = arm.localEulerAngles;
            // The factor (0.5 + sin/2) lies between 0 and 1 and is scaled by -42 degrees and
            // jumpPercent. Each arm index shifts the phase by one radian. At full speed with sin
            // at 1 the arm sits at -42 degrees.
            localEulerAngles.z = (0.5f + Mathf.Sin(this.mainRotator.getRotationsCount() * 22f + i) / 2f) * this.armRaiseAngle * this.jumpPercent;
            arm.localEulerAngles = localEulerAngles;
        }
    }
}
