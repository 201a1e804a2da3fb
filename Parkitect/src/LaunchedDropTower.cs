/*
 * Launches a car up a tower with constant thrust against gravity, lets it fall back, brakes it
 * near the base, and repeats for the configured number of launches. Each tick applies gravity and,
 * while ACCELERATING, adds thrust until speed passes targetSpeed. In DROPPING it blends speed down
 * near the base and counts a launch when the car reaches the floor. Initialize and setHeight
 * recompute targetSpeed from the tower height.
 */
using UnityEngine;

public class LaunchedDropTower : TowerRide
{
    private enum State
    {
        ACCELERATING,
        DROPPING
    }

    private const float acceleration = 20f;
    private const float terminalVelocity = 30.555557f;

    public CaldavoEvent launchSound;
    public CaldavoEvent brakeSound;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentSpeed;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentHeight;

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3, I18N.GetString("Launches"));

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int completedLaunches;

    /// <summary>
    /// Overwritten by recalculateTargetSpeed; not serialized.
    /// </summary>
    private float targetSpeed = 13.888889f;
    /// <summary>
    /// Makes the brake sound play once per braking phase; it is cleared while accelerating.
    /// </summary>
    private bool braking = false;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void Initialize()
    {
        base.Initialize();

        this.recalculateTargetSpeed();
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.ACCELERATING;

        currentHeight = 0f;
        currentSpeed = 0f;

        completedLaunches = 0;

        launchSound.playFlat(car.transform);
        runloopSound.setParameter(0.0f);
        runloopSound.playFlat(car.transform);
    }

    public override void setHeight(float height)
    {
        base.setHeight(height);

        this.recalculateTargetSpeed();
    }

    private void recalculateTargetSpeed()
    {
        // Example: height 12 gives sqrt(2*20*10*0.9*3) = sqrt(1080), about 32.86, times 9.81/20,
        // which is about 16.12.
        float v = Mathf.Sqrt(2f * 20f * (getHeight() - 2f) * 0.9f * 3f) * 9.81f / acceleration;
        this.targetSpeed = v;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // Gravity applies in both states, so the net push while accelerating is 20 minus 9.81.
        currentSpeed -= 9.81f * Time.deltaTime;
        currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);

        if (currentState == State.ACCELERATING)
        {
            currentSpeed += acceleration * Time.deltaTime;

            this.braking = false;

            if (currentSpeed > targetSpeed)
            {
                // Thrust ends here; the car keeps rising on its speed, then falls under gravity.
                currentState = State.DROPPING;
            }
        }
        else if (currentState == State.DROPPING)
        {
            if (currentHeight < baseHeight)
            {
                // Local target that shadows the field. Example: height 0.5 gives -4.1.
                float targetSpeed = -8f * currentHeight - 0.1f;
                if (targetSpeed > currentSpeed)
                {
                    currentSpeed = Mathf.Lerp(
                        currentSpeed,
                        Mathf.Max(currentSpeed, targetSpeed),
                        1 - currentHeight / baseHeight
                    );

                    if (!this.braking)
                    {
                        this.brakeSound.playFlat(transform);
                    }
                    this.braking = true;
                }

                // In the zone, speed also loses 95% of itself per second.
                currentSpeed -= currentSpeed * 0.95f * Time.deltaTime;
            }

            // Each landing counts a launch and switches back to thrust. The launch sound is
            // skipped once the launch count is reached.
            if (currentHeight <= 0)
            {
                completedLaunches++;
                currentState = State.ACCELERATING;

                if (!shouldLetGuestsOut(stationController))
                {
                    launchSound.playFlat(transform);
                }
            }
        }

        currentHeight += currentSpeed * (1f / 3f) * Time.deltaTime;

        // Example: speed 10 gives a parameter of 10*3.6/70, about 0.51.
        runloopSound.setParameter(Mathf.Abs(currentSpeed) * 3.6f / 70f);

        if (currentHeight < 0f)
        {
            currentSpeed = 0f;
            currentHeight = 0f;
        }

        if (this.shouldLetGuestsOut(stationController))
        {
            runloopSound.stop();
        }

        car.localPosition = new Vector3(0f, currentHeight, 0f);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return completedLaunches >= roundSettings.value && currentHeight <= 0f;
    }
}
