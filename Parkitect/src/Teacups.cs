/*
 * Spins a main platform for the set number of rounds and drives the cups, their spinners and the
 * central pot from it each tick. tick stays in STARTING until full speed, then RUNNING until
 * enough rotations, then STOPPING. Guests may leave once the main rotator has stopped.
 */
using Parkitect.UI;
using UnityEngine;

public class Teacups : FlatRide
{
    public Transform mainAxis;
    public Transform pot;
    public Transform[] spinners;
    public Transform[] cups;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    private int accelerationSpeed = 4;
    private float maxSpeed = 40.0f;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(5);

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();

        mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.STARTING;
        mainRotator.start();

        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        mainRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            // With the default 5 rounds, stopping begins at 4.25 rotations.
            if (mainRotator.getRotationsCount() >= roundSettings.value - 0.75f)
            {
                currentState = State.STOPPING;
                mainRotator.stop();

                triggerDecelerateSound();
            }
        }

        // Spinners and cups are set absolutely from three times the platform's angle, with the
        // spinners reversed. A 10 degree platform turn puts the cups at 30 and the spinners at
        // -30.
        foreach (var spinner in spinners)
        {
            Vector3 euler = spinner.localEulerAngles;
            euler.y = -mainAxis.localEulerAngles.y * 3.0f;
            spinner.localEulerAngles = euler;
        }

        foreach (var cup in cups)
        {
            Vector3 euler = cup.localEulerAngles;
            euler.y = mainAxis.localEulerAngles.y * 3.0f;
            cup.localEulerAngles = euler;
        }

        // The pot turns step by step against the platform at 1.2 times the rotator's current
        // speed, so it stands still when that speed is zero.
        pot.Rotate(UnityEngine.Vector3.up, -Time.deltaTime * mainRotator.getCurrentSpeed() * 1.2f);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool val = currentState == State.STOPPING && mainRotator.isStopped();
        return val;
    }

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }
}
