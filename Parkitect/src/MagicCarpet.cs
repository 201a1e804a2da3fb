/*
 * Swings a gondola on two arms in three phases. It winds up with a growing pendulum swing, makes
 * full loops for the configured rounds, then stops with a shrinking swing. startPendulumPosition
 * is reused across states: as a phase in radians while STARTING and STOPPING, and as an angle in
 * degrees while RUNNING. Each state change resets or reseeds it. Every tick the gondola's forward
 * is reset to the ride's forward as the arms turn.
 */
using UnityEngine;

public class MagicCarpet : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING,
        STOPPED
    }

    private const float windUpAngleTarget = 180f;

    public Transform arm1;
    public Transform arm2;
    public Transform gondola;

    private float windUpDuration = 1.5f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float startPendulumPosition;

    protected override void Awake()
    {
        base.Awake();

        this.addAttractionSetting(roundSettings);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        this.currentState = State.STARTING;
        this.startPendulumPosition = 0f;
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        float armRotation = 0f;
        if (currentState == State.STARTING)
        {
            startPendulumPosition += Time.deltaTime / windUpDuration;
            // The phase grows by 1/1.5 per second while the swing amplitude lerps from 0 toward
            // 180 degrees over a phase of 4.5π. The switch at 4.4π comes after about 20.7 seconds,
            // at about 176 degrees of amplitude.
            armRotation = Mathf.Sin(startPendulumPosition) * Mathf.Lerp(0f, windUpAngleTarget, startPendulumPosition / (Mathf.PI * 4.5f));

            if (startPendulumPosition > Mathf.PI * 4.4f)
            {
                // Carries the last arm angle in degrees into RUNNING, so the loops start where the
                // swing ended.
                startPendulumPosition = armRotation;
                this.currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Angular speed is (cos+1)/2 * 144 + 40 degrees per second. That is 184 at multiples
            // of 360 and 40 at odd multiples of 180.
            startPendulumPosition += (Mathf.Cos(startPendulumPosition / 360f * Mathf.PI * 2f) + 1) / 2f * Time.deltaTime * 360f / 2.5f + 40f * Time.deltaTime;

            armRotation = startPendulumPosition;

            // Example: 6 rounds end past 2160 degrees, which is close to a full-turn angle.
            if (startPendulumPosition > roundSettings.value * 360)
            {
                startPendulumPosition = 0;
                this.currentState = State.STOPPING;
                triggerDecelerateSound();
            }
        }
        else if (currentState == State.STOPPING)
        {
            startPendulumPosition += Time.deltaTime / windUpDuration;
            // Amplitude shrinks from 180 to 0 over a phase of 4π, which takes about 18.8 seconds.
            armRotation = Mathf.Sin(startPendulumPosition) * Mathf.Lerp(windUpAngleTarget, 0f, startPendulumPosition / (Mathf.PI * 4));

            if (startPendulumPosition > Mathf.PI * 4)
            {
                currentState = State.STOPPED;
            }
        }

        // The parameter is 1 with the arm at 0 degrees and 0 at 180.
        runloopSound.setParameter(1 - Mathf.Abs(Mathf.Sin(armRotation * Mathf.Deg2Rad / 2)));

        arm1.localRotation = Quaternion.Euler(armRotation, 0f, 0f);
        arm2.localRotation = arm1.localRotation;

        gondola.transform.forward = transform.forward;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool result = this.currentState == State.STOPPED;
        return result;
    }
}
