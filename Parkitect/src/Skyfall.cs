/*
 * Drives a tower with two cars that take turns. Each start launches the car at nextCar and moves
 * nextCar to the other car, whose seats are then emptied and refilled while the first one rides.
 * Each car runs its own state machine: it climbs to three units below the tower height and holds
 * there until the other car leaves DROPPING or the attraction closes. It then tilts forward and
 * free-falls, braking near the base while its tilt swings back like a pendulum. Seats are laid out
 * eight per car, so car n owns seats n*8 to n*8+7.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class Skyfall : TowerRide
{
    public CaldavoEvent raiseLoopSound;
    public CaldavoEvent dropLoopSound;
    
    public Transform car2;
    private const float tiltAngle = 95.0f;
    /// <summary>
    /// About 2.22, the top climb speed; height advances by speed times a third of the frame time.
    /// </summary>
    private const float targetSpeed = 10.0f / 4.5f / 1.0f;
    private const float acceleration = 0.2f;
    private const float armLength = 1.8000001f;
    private const int seatsPerCar = 8;
    private const float terminalVelocity = 30.555557f;

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private SkyfallCar[] cars;
    
    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextCar;

    public override void Initialize()
    {
        base.Initialize();

        // The cars are built only when absent, so restored cars keep their progress. setData runs
        // either way because the transforms and the pairing carry no Serialized attribute.
        if (cars == null)
        {
            cars = new SkyfallCar[2];
            cars[0] = new SkyfallCar();
            cars[1] = new SkyfallCar();
        }
        
        cars[0].setData(car, this, cars[1]);
        cars[1].setData(car2, this, cars[0]);
    }

    public override void onStartRide()
    {
        base.onStartRide();
        
        cars[nextCar].onStartRide();
        
        // Cycles 0, 1, 0 and so on. After a start, nextCar names the car to unload and load next.
        nextCar = (nextCar + 1) % cars.Length;
    }

    public override void tick(StationController stationController)
    {
        foreach (var c in cars)
        {
            c.tick(stationController);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        if (state == Attraction.State.CLOSED)
        {
            bool val = true;
            foreach (var c in cars)
            {
                val &= c.shouldLetGuestsOut();
            }

            return val;
        }
        
        // Normally only the car at nextCar must be down. When the attraction is closed every car
        // must be, since the AND stays true only if each car agrees; isCycleFinished likewise
        // waits for nextCar to wrap back to 0.
        return cars[nextCar].shouldLetGuestsOut();
    }

    public override bool isCycleFinished()
    {
        return nextCar == 0;
    }

    public override bool canLetMoreGuestsIn()
    {
        for (int i = 0; i < seatsPerCar; ++i)
        {
            if (!seats[nextCar * seatsPerCar + i].isOccupied)
                return true;
        }

        return false;
    }
    
    public override void letGuestIn(StationController stationController, Guest guest)
    {
        Seat seat = null;
        // Probing starts at a random seat and wraps: with r = 5 it checks 5, 6, 7, 0, 1 and so on,
        // spreading guests over the car. seat stays null only when all eight are occupied, the
        // case canLetMoreGuestsIn reports as false.
        int r = Random.Range(0, seatsPerCar);
        for (int i = 0; i < seatsPerCar; ++i)
        {
            if (!seats[nextCar * seatsPerCar + (r+i) % seatsPerCar].isOccupied)
            {
                seat = seats[nextCar * seatsPerCar + (r+i) % seatsPerCar];
                break;
            }
        }
        
        makePersonWalkToSeat(guest, stationController, seat);
    }
    
    public override bool letGuestsOut(StationController stationController)
    {
        for (int i = 0; i < seatsPerCar; ++i)
        {
            makePersonOnSeatWalkToExit(seats[nextCar * seatsPerCar + i], stationController);
        }
        
        return true;
    }

    public override bool restraintsOpened()
    {
        return restraintControllers[nextCar].isOpen();
    }
    
    
    private class SkyfallCar : SerializedRawObject
    {
        private enum State
        {
            ASCENDING,
            HOLDING,
            TILTING,
            DROPPING
        }

        /// <summary>
        /// Starting in DROPPING with zero height and speed makes a new car count as landed, both
        /// for shouldLetGuestsOut and for isWaiting.
        /// </summary>
        [Serialized] private State currentState = State.DROPPING;
        [Serialized] private float currentSpeed;
        [Serialized] private float currentHeight;

        private SkyfallCar otherCar;
        private Transform transform;
        private Transform tiltTransform;
        private Skyfall skyfall;

        private MHandle raiseSoundInstance;
        private MHandle dropSoundInstance;

        [Serialized] private float tiltProgress;
        private float angularAcceleration;
        private float angularVelocity;
        private float currentAngle;

        public void setData(Transform transform, Skyfall skyfall, SkyfallCar otherCar)
        {
            this.transform = transform;
            this.skyfall = skyfall;

            this.otherCar = otherCar;

            tiltTransform = transform.GetChild(0);
        }

        public void onStartRide()
        {
            currentState = State.ASCENDING;
            currentHeight = 0;
            currentSpeed = 0;
            tiltProgress = 0;

            raiseSoundInstance = skyfall.raiseLoopSound.playFlat(transform, false);
        }

        public void tick(StationController stationController)
        {
            // Movement and the height clamps run in every state before the state logic, keeping
            // height between 0 and three below the tower height.
            currentHeight += currentSpeed * Time.deltaTime * (1 / 3.0f);

            if (currentHeight < 0)
            {
                currentSpeed = 0;
                currentHeight = 0;
                angularVelocity -= angularVelocity * 0.6f * Time.deltaTime;
            }

            if (currentHeight >= (skyfall.getHeight() - 3.0f))
            {
                currentSpeed = 0;
                currentHeight = skyfall.getHeight() - 3.0f;
            }
            
            transform.localPosition = new Vector3(0, currentHeight, 0);

            if (currentState == State.ASCENDING)
            {
                currentSpeed += acceleration * Time.deltaTime;
                currentSpeed = Mathf.Min(currentSpeed, targetSpeed);
                // Slows toward the top in proportion to the distance left, e.g. 0.5 left allows
                // 2.22*0.5 ≈ 1.11. The speed never drops below 0.1, so the car always reaches the
                // clamp and switches to HOLDING that same tick.
                currentSpeed = Mathf.Max(0.1f, Mathf.Min(currentSpeed, targetSpeed * ((skyfall.getHeight() - 3.0f) - currentHeight)));

                if (currentHeight >= skyfall.getHeight() - 3.0f)
                {
                    if (raiseSoundInstance != null)
                    {
                        raiseSoundInstance.Stop(-1f);
                        raiseSoundInstance = null;
                    }
                    
                    currentState = State.HOLDING;
                }
            }
            else if (currentState == State.HOLDING)
            {
                // The top car waits while the other car is in DROPPING, which includes sitting at
                // the bottom, and goes on once that car begins its climb. A closed attraction
                // skips the wait so both cars come down.
                if (otherCar.isWaiting() && skyfall.state != Attraction.State.CLOSED)
                    return;

                dropSoundInstance = skyfall.dropLoopSound.playFlat(transform, false);
                currentState = State.TILTING;
            }
            else if (currentState == State.TILTING)
            {
                // The tilt takes two seconds, eased by a Hermite curve from upright to 95 degrees.
                tiltProgress = Mathf.Clamp01(tiltProgress + Time.deltaTime / 2);

                tiltTransform.localRotation = Quaternion.Lerp(Quaternion.identity,
                    Quaternion.Euler(tiltAngle, 0, 0), Mathfx.Hermite(0, 1, tiltProgress));

                if (tiltProgress >= 1)
                {
                    // While triggerIsBroken(STUCK) returns true, the car stays fully tilted in
                    // TILTING and the check repeats every tick. The pendulum then starts from the
                    // same 95 degrees as the tilt.
                    if (!stationController.getAttraction().triggerIsBroken(BreakReason.STUCK))
                    {
                        currentAngle = 95 * Mathf.Deg2Rad;
                        currentState = State.DROPPING;
                    }
                }
            }
            else if (currentState == State.DROPPING)
            {               
                currentSpeed -= 9.81f * Time.deltaTime;
                currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);

                // Within two units above the base, a share min(1, 2*dt) of the speed is removed
                // each tick.
                if (currentHeight < skyfall.getBaseHeight() + 2.0f)
                {
                    currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 2.0f);
                }
                
                if (currentHeight < skyfall.getBaseHeight())
                {
                    if (dropSoundInstance != null)
                    {
                        dropSoundInstance.Stop(-1f);
                        dropSoundInstance = null;
                    }
                    
                    // Below the base the braking is applied again, then speed is pulled toward a
                    // floor of -targetSpeed*height-0.1 with a weight that grows near the ground:
                    // base 4 and height 1 give weight 0.75.
                    currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 2.0f);
                    currentSpeed = Mathf.Lerp(currentSpeed,
                        Mathf.Max(currentSpeed, -targetSpeed * currentHeight - 0.1f),
                        1.0f - currentHeight / skyfall.getBaseHeight());
                    
                    // The tilt swings back as a damped pendulum of length 1.8; at 95 degrees the
                    // pull is about -9.8*0.996/1.8 ≈ -5.4 rad/s².
                    angularAcceleration = -9.8f * Mathf.Sin(currentAngle) / armLength;

                    angularVelocity += angularAcceleration * Time.deltaTime;
                    angularVelocity -= angularVelocity * 0.25f * Time.deltaTime;
                    
                    currentAngle += angularVelocity * Time.deltaTime;
                    
                    tiltTransform.localRotation = Quaternion.Euler(currentAngle * Mathf.Rad2Deg, 0, 0);
                }
            }
        }

        public bool shouldLetGuestsOut()
        {
            return currentState == State.DROPPING && currentSpeed <= 0 && currentHeight <= 0 &&
                   Mathf.Abs(angularVelocity) <= 0.05f && Mathf.Abs(angularAcceleration) <= 0.005f;
        }

        public bool isWaiting()
        {
            return currentState == State.DROPPING;
        }
    }
}
