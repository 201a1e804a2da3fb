/*
 * Spins a main axis through a Rotator in three phases. SPEED_UP lasts until full speed, RUNNING
 * until the set rounds are nearly complete, and SLOW_DOWN while the Rotator is stopped. Guests may
 * leave once it has come to rest. On every active tick, each arm's yaw is set to minus twice the
 * main axis yaw, so the arms counter-rotate at double rate.
 */
using System.Collections.Generic;
using UnityEngine;

public class Twister : FlatRide
{
    public Transform mainAxis;
    public Transform[] arms;
    private int accelerationSpeed = 12;
    private float maxSpeed = 80f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    /// <summary>
    /// The ride has no separate stopped state. SLOW_DOWN together with a stopped rotator means the
    /// cycle is over.
    /// </summary>
    private enum State { SPEED_UP, RUNNING, SLOW_DOWN }

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void eventStart()
    {
        base.eventStart();
        mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
        // The main axis turns in the rotator's negative direction.
        mainRotator.setDirection(-1);
    }

    public override void onStartRide()
    {
        base.onStartRide();
        currentState = State.SPEED_UP;
        mainRotator.start();
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return; // freeze ride in time
        }

        mainRotator.tick(Time.deltaTime);

        if (currentState == State.SPEED_UP)
        {
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            // The stop is commanded 0.75 rounds early, for example at 5.25 with 6 rounds. While
            // broken by control failure, it is never commanded.
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && mainRotator.getRotationsCount() >= (roundSettings.value - 0.75f))
            {
                currentState = State.SLOW_DOWN;
                mainRotator.stop();
                triggerDecelerateSound();
            }
        }

        foreach (Transform arm in arms)
        {
            Vector3 transformEulerAngles = arm.localEulerAngles;
            // Sets the arm yaw absolutely rather than adding to it. For example, a main yaw of 30
            // gives −60, which Unity stores as 300.
            transformEulerAngles.y = -mainAxis.localEulerAngles.y * 2;
            arm.localEulerAngles = transformEulerAngles;
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return (currentState == State.SLOW_DOWN && mainRotator.isStopped());
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (condition == Condition.BROKEN)
            {
                // A control failure triples the top speed, and returning to any other condition
                // restores it.
                mainRotator.setMaxSpeed(maxSpeed * 3);
            }
            else
            {
                mainRotator.setMaxSpeed(maxSpeed);
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // For unknown reason, SpeedUp sound is heard when loading a savegame not in speedup state.
        // Changing initial state shouldn't hurt too much.
        if (context.header.savegameVersion < 37)
        {
            // Older saves load into SLOW_DOWN, so guests are released as soon as the rotator
            // reports it has stopped.
            currentState = State.SLOW_DOWN;
        }
    }
}
