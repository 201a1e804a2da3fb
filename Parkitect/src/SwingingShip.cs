/*
 * Simulates the ship as a damped pendulum on every active tick. It pumps the ship near the bottom
 * of each swing until it reaches a target speed, then counts bottom crossings against the swings
 * setting. After that it adds extra damping near the bottom until the ship comes to rest. The
 * swing sound is chosen by how far the ship reached at each turning point.
 */
using Parkitect.UI;
using UnityEngine;

public class SwingingShip : FlatRide
{
    public Transform mainAxis;

    public CaldavoEvent swingLowSound;
    public CaldavoEvent swingMediumSound;
    public CaldavoEvent swingHighSound;

    private float armLength = 4.5f;
    private float angularAcceleration;

    private float targetAngularVelocity = 0.7f;
    private float previousAngle;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float mainAxisAngularVelocity;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentAngle;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float completedSwings;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = 
        new AttractionSettingRounds(3, I18N.GetString("Swings"));

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.STARTING;
        triggerAccelerateSound();
        
        currentAngle = 0;
        completedSwings = 0;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        float previousVelocity = mainAxisAngularVelocity;

        // The length is 4.5*3 = 13.5, so at 30 degrees the pull is -9.8*0.5/13.5 ≈ -0.36 rad/s². A
        // light 5% per second damping runs in every state.
        angularAcceleration = -9.8f * Mathf.Sin(currentAngle) / (armLength * 3);

        mainAxisAngularVelocity += angularAcceleration * Time.deltaTime;
        mainAxisAngularVelocity -= mainAxisAngularVelocity * 0.05f * Time.deltaTime;

        previousAngle = currentAngle;
        currentAngle += mainAxisAngularVelocity * Time.deltaTime;
        mainAxis.localRotation = Quaternion.Euler(currentAngle * Mathf.Rad2Deg, 0, 0);

        if (currentState == State.STARTING || currentState == State.RUNNING)
        {
            if (Mathf.Abs(mainAxisAngularVelocity) < targetAngularVelocity)
            {
                if (Mathf.Abs(Mathf.DeltaAngle(mainAxis.localEulerAngles.x, 0)) < 15)
                {
                    // Pumps only within 15 degrees of the bottom and along the current motion.
                    // Unity's Mathf.Sign returns 1 for 0, so a ship at rest gets its first push in
                    // the positive direction.
                    mainAxisAngularVelocity += Time.deltaTime * 0.15f * Mathf.Sign(mainAxisAngularVelocity);
                }
            }
        }

        if (currentState == State.STARTING)
        {
            if (Mathf.Abs(mainAxisAngularVelocity) >= targetAngularVelocity)
            {
                currentState = State.RUNNING;
                
                triggerDecelerateSound();
            }
        }
        else if (currentState == State.RUNNING)
        {
            // One swing counts each time the angle changes sign as the ship passes the bottom;
            // with the default 3, STOPPING begins on the third crossing.
            if (Mathf.Sign(previousAngle) != Mathf.Sign(currentAngle))
            {
                completedSwings++;
            }

            if (completedSwings >= roundSettings.value)
            {
                currentState = State.STOPPING;
            }
        }
        else if (currentState == State.STOPPING)
        {
            if (Mathf.Abs(Mathf.DeltaAngle(mainAxis.localEulerAngles.x, 0)) < 15)
            {
                mainAxisAngularVelocity -= mainAxisAngularVelocity * 0.25f * Time.deltaTime;
            }
        }

        // Velocity flips sign at a turning point, where the angle equals the swing's reach;
        // reaches of 20 degrees or less play no sound.
        if (Mathf.Sign(previousVelocity) != Mathf.Sign(mainAxisAngularVelocity))
        {
            if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 60.0)
            {
                swingHighSound.playFlat(transform, false);
            }
            else if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 40.0)
            {
                swingMediumSound.playFlat(transform, false);
            }
            else if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 20.0)
            {
                swingLowSound.playFlat(transform, false);
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // An acceleration within 0.001 means sin(angle) ≤ 0.001*13.5/9.8 ≈ 0.0014, about 0.08
        // degrees from the bottom.
        bool val = currentState == State.STOPPING && Mathf.Abs(mainAxisAngularVelocity) <= 0.01f &&
                   Mathf.Abs(angularAcceleration) <= 0.001f;
        return val;
    }

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }
}
