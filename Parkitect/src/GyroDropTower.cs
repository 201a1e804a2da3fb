/*
 * Drives a tower ride whose car climbs while a rotator spins it, then falls freely and brakes near
 * the bottom, with a separate catch car that follows it down. tick does nothing without a station
 * controller. With one, the car moves only while the station is ACTIVE, but the catch car moves on
 * every call. During ASCENDING the catch car copies the car's height. After the switch to DROPPING
 * it lowers at its own slower speed, and isReadyToStart waits for it to reach zero. State,
 * heights, speeds and the rotator are serialized except in blueprints.
 */
using UnityEngine;

public class GyroDropTower : TowerRide
{
    private enum State
    {
        ASCENDING,
        DROPPING
    }

    [SerializeField]
    protected Transform carRotator;

    [SerializeField]
    protected Transform catchCar;

    [SerializeField]
    protected Transform catchCarCables;

    public CaldavoEvent spinLoopSound;

    public CaldavoEvent elevationChangeLoopSound;
    public CaldavoEvent catchCarLowerLoopSound;

    /// <summary>
    /// Caps the climbing speed, and also scales the slow-down near the top of the climb.
    /// </summary>
    private const float targetSpeed = 1.6666667f;
    private const float terminalVelocity = 30.555557f;

    /// <summary>
    /// Used both as the climb acceleration and as the catch car's downward acceleration.
    /// </summary>
    private const float acceleration = 0.2f;

    private float rotAccelerationSpeed = 3f;
    private float rotMaxSpeed = 15f;

    /// <summary>
    /// The catch car's speed is clamped to plus or minus this value.
    /// </summary>
    private const float catchCarDropTargetSpeed = 3.3333335f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentSpeed;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentHeight;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float catchCarCurrentSpeed;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float catchCarCurrentHeight;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    public override void Initialize()
    {
        base.Initialize();

        // Sizes the cables for the catch car height as it stands at initialization.
        updateCable();
    }

    public override void eventStart()
    {
        base.eventStart();

        // Binds the rotator to carRotator with its acceleration and top speed; this must run
        // before tickCar calls mainRotator.tick.
        mainRotator.Initialize(carRotator, rotAccelerationSpeed, rotMaxSpeed);
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.ASCENDING;
        elevationChangeLoopSound.playFlat(car.transform);

        currentHeight = 0;
        currentSpeed = 0f;
    }

    public override void tick(StationController stationController)
    {
        if (stationController == null)
        {
            return;
        }
        else if (stationController.getState() == StationController.State.ACTIVE)
        {
            tickCar(stationController);
        }

        // Runs even when the station is not ACTIVE, so the catch car can keep lowering and the
        // cable stays in sync.
        tickCatchCar(stationController);
    }

    public void tickCar(StationController stationController)
    {
        // The spin is only advanced while climbing.
        if (currentState != State.DROPPING)
        {
            mainRotator.tick(Time.deltaTime);
        }

        if (currentState == State.ASCENDING)
        {
            currentSpeed += acceleration * Time.deltaTime;
            currentSpeed = Mathf.Min(currentSpeed, targetSpeed);

            // Slows the climb in proportion to the distance left. Example: height 30 and
            // currentHeight 27.5 leave 0.5, times 1.667 gives about 0.83, so speed is capped
            // there. The 0.1 floor keeps the car creeping until it meets the top clamp.
            currentSpeed = Mathf.Max(0.1f, Mathf.Min(currentSpeed, targetSpeed * (getHeight() - 2f - currentHeight)));

            // In the top 4 units the spin is stopped once getRotationsCount is more than 0.85
            // above getCompletedRotationsCount.
            if (currentHeight >= getHeight() - 4)
            {
                if (mainRotator.getRotationsCount() > mainRotator.getCompletedRotationsCount() + 0.85f)
                {
                    mainRotator.stop();
                    spinLoopSound.stop();
                }
            }
            else if (currentHeight >= 0.5f && mainRotator.isStopped())
            {
                mainRotator.start();
                spinLoopSound.playFlat(car.transform);
            }

            // The drop needs both the top clamp and a stopped rotator. While
            // triggerIsBroken(BreakReason.STUCK) returns true, the car waits at the top in
            // ASCENDING.
            if (currentHeight >= getHeight() - 2)
            {
                elevationChangeLoopSound.stop();

                if (mainRotator.isStopped() && !triggerIsBroken(BreakReason.STUCK))
                {
                    currentState = State.DROPPING;

                    triggerAccelerateSound(car.transform);
                }
            }
        }
        else if (currentState == State.DROPPING)
        {
            currentSpeed -= 9.81f * Time.deltaTime;
            currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);

            // Braking zone: below baseHeight plus the smaller of 6 and a fifth of the height. For
            // height 40 that is baseHeight + 6.
            if (currentHeight < baseHeight + Mathf.Min(6, getHeight() / 5.0f))
            {
                // Damps speed by 1.75 times dt each frame. With dt 0.02 that removes 3.5% of it;
                // Clamp01 stops it outright on very long frames.
                currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 1.75f);

                // Blends toward a small speed proportional to height so the car settles at zero.
                // Example: height 1.2 and baseHeight 2 give a target of -2.1 and a weight of 0.4.
                // Above baseHeight the weight is negative, and Lerp clamps it to 0, so only the
                // damping applies.
                currentSpeed = Mathf.Lerp(
                    currentSpeed,
                    Mathf.Max(currentSpeed, -targetSpeed * currentHeight - 0.1f),
                    1 - currentHeight / baseHeight
                );
                
                triggerDecelerateSound();
            }
        }

        // Height changes by a third of the speed per second.
        currentHeight += currentSpeed * (1f / 3f) * Time.deltaTime;

        if (currentHeight < 0f)
        {
            currentSpeed = 0f;
            currentHeight = 0f;
            elevationChangeLoopSound.stop();
        }
        // Clamping to height minus 2 with speed zero means the drop starts from rest.
        if (currentHeight >= getHeight() - 2f)
        {
            currentSpeed = 0f;
            currentHeight = getHeight() - 2;
        }

        car.localPosition = new Vector3(0f, currentHeight, 0f);
    }

    public void tickCatchCar(StationController stationController)
    {
        if (currentState == State.ASCENDING)
        {
            catchCarCurrentHeight = currentHeight;
        }
        else if (currentState == State.DROPPING)
        {
            catchCarCurrentSpeed -= acceleration * Time.deltaTime;
            catchCarCurrentSpeed = Mathf.Clamp(catchCarCurrentSpeed, -catchCarDropTargetSpeed, catchCarDropTargetSpeed);
            catchCarCurrentHeight += catchCarCurrentSpeed * (1f / 3f) * Time.deltaTime;

            // Below baseHeight the catch car blends toward a small speed proportional to its
            // height, and its lowering loop stops. Above it, the loop is restarted whenever it is
            // not playing.
            if (catchCarCurrentHeight < baseHeight)
            {
                catchCarCurrentSpeed = Mathf.Lerp(
                    catchCarCurrentSpeed,
                    Mathf.Max(catchCarCurrentSpeed, -catchCarDropTargetSpeed * catchCarCurrentHeight - 0.1f),
                    1 - catchCarCurrentHeight / baseHeight
                );

                catchCarLowerLoopSound.stop();
            }
            else if (!catchCarLowerLoopSound.isPlaying())
            {
                catchCarLowerLoopSound.playFlat(catchCar.transform);
            }
        }

        if (catchCarCurrentHeight < 0f)
        {
            catchCarCurrentSpeed = 0f;
            catchCarCurrentHeight = 0f;
        }
        if (catchCarCurrentHeight >= getHeight() - 2f)
        {
            catchCarCurrentSpeed = 0f;
            catchCarCurrentHeight = getHeight() - 2;
        }

        catchCar.localPosition = new Vector3(0f, catchCarCurrentHeight, 0f);

        updateCable();
    }

    public override void setHeight(float height)
    {
        base.setHeight(height);

        updateCable();
    }

    private void updateCable()
    {
        // Cable length runs from 1 below the top down to the catch car. Example: height 30 with
        // the catch car at 10 gives 19.
        float targetScale = getHeight() - 1f - catchCarCurrentHeight;
        catchCarCables.localScale = new Vector3(1f, targetScale, 1f);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // The floor clamp sets speed to 0, so this turns true on the first tick the car lands
        // after the drop.
        return currentState == State.DROPPING && currentSpeed <= 0f && currentHeight <= 0f;
    }

    public override bool isReadyToStart()
    {
        return catchCarCurrentSpeed <= 0f && catchCarCurrentHeight <= 0f;
    }
}
