/*
 * Runs a ride whose main arm carries gondolas that hang from it as pendulums, with one gondola
 * loaded per cycle. onStartRide alternates between two modes. From STOPPING it enters LOADING,
 * which eases the arm from 0 to 180 degrees about x over 15 seconds. From any other state it
 * enters RUNNING, spinning the arm through a Rotator until the set rounds are done. Every call
 * moves nextGondola on, and the seat, exit and restraint methods only address that gondola's block
 * of seats. Nested SeatSpinner objects integrate each gondola's swing against the arm's pose, and
 * FenceController coroutines ease the fence restraints open and closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Turbine : FlatRide
{
    /// <summary>
    /// The seats array is indexed as gondola × 10 + seat, so gondola 1 owns seats 10 through 19.
    /// </summary>
    private const int seatsPerGondola = 10;
    /// <summary>
    /// The radius from the main axis to each gondola's pivot, used by SeatSpinner.getArmPos.
    /// </summary>
    private const float armLength = 6f;

    public Transform mainAxis;
    public Transform[] seatSpinnerTransforms;
    public Transform[] fans;
    public Transform[] fenceRestraints;

    private int mainRotatorAccelerationSpeed = 6;
    private float mainRotatorMaxSpeed = 40f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState = State.STOPPING;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextGondola;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float loadingProgress;

    private enum State { LOADING, RUNNING, STOPPING }

    /// <summary>
    /// Rebuilt on every eventStart and not serialized.
    /// </summary>
    private FenceController[] fenceControllers;
    private SeatSpinner[] seatSpinners;

    /// <summary>
    /// Decays each frame, is overwritten with the rotator speed while the station is active, and is
    /// forced to 10 during loading.
    /// </summary>
    private float fanSpeed;

    /// <summary>
    /// The previous integration step, seeded in Awake with at least 0.01 so the dt / prevDt ratio
    /// in SeatSpinner.integrate never divides by zero.
    /// </summary>
    private float previousDeltaTime;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);

        previousDeltaTime = Mathf.Max(Time.deltaTime, 0.01f);
    }

    public override void eventStart()
    {
        base.eventStart();
        // Runs before updateArmLoading and the SeatSpinner constructors, both of which read
        // mainRotator.axis.
        mainRotator.Initialize(mainAxis, mainRotatorAccelerationSpeed, mainRotatorMaxSpeed, Vector3.right);
        // A ride saved mid-load gets its arm put back at the saved loadingProgress, which advances
        // by one extra frame here.
        if (currentState == State.LOADING)
        {
            updateArmLoading();
        }

        seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
        for (int i = 0; i < seatSpinnerTransforms.Length; i++)
        {
            // Each spinner's offset grows by 180 degrees per index, so the first two sit on
            // opposite sides of the axis.
            seatSpinners[i] = new SeatSpinner(seatSpinnerTransforms[i], mainRotator, i * 180);
        }

        fenceControllers = new FenceController[fenceRestraints.Length];
        for (int i = 0; i < fenceRestraints.Length; i++)
        {
            // Opened fences sit 125 degrees about x from the rotation they had when this
            // controller was built.
            fenceControllers[i] = new FenceController(fenceRestraints[i], new Vector3(125, 0, 0));
        }
    }

    public override void onStartRide()
    {
        base.onStartRide();
        if (currentState == State.STOPPING)
        {
            currentState = State.LOADING;
            loadingProgress = 0;
        }
        else
        {
            currentState = State.RUNNING;
            mainRotator.start();
        }
        
        // Cycles through the gondolas, for example 0 → 1 → 0 with two spinners, before the gates
        // open, so boarding targets the new gondola.
        nextGondola = (nextGondola + 1) % seatSpinnerTransforms.Length;
        openFences();
        triggerAccelerateSound(mainRotator.axis);
    }

    public override void tick(StationController stationController)
    {
        // Proportional decay: at 60 fps each frame removes about 0.83% of the speed. It runs even
        // while the station is frozen, so the fans coast down.
        fanSpeed -= fanSpeed * 0.5f * Time.deltaTime;
        foreach (Transform fan in fans)
        {
            fan.Rotate(0, 0, fanSpeed * Time.deltaTime * 50);
        }

        // The step is capped at 0.2 s to keep the integration stable. A zero step, such as while
        // the game is paused, is skipped so previousDeltaTime never becomes 0.
        float dt = Mathf.Min(Time.deltaTime, 0.2f);
        if (dt > 0f)
        {
            foreach (SeatSpinner seatSpinner in seatSpinners)
            {
                seatSpinner.integrate(dt, previousDeltaTime);
            }
            previousDeltaTime = dt;
        }

        // Placed after the pendulum update so the gondolas keep swinging even while the ride
        // itself is frozen.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return; // freeze ride in time
        }


        mainRotator.tick(Time.deltaTime);
        fanSpeed = mainRotator.getCurrentSpeed();

        if (currentState == State.LOADING)
        {
            updateArmLoading();
        }
        else if (currentState == State.RUNNING)
        {
            // While broken by control failure, the ride never stops. It also waits until the
            // rotator is back within its normal top speed, since breaking triples the allowed
            // maximum.
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) &&
                mainRotator.getCurrentSpeed() <= mainRotatorMaxSpeed &&
                mainRotator.getRotationsCount() >= roundSettings.value)
            {
                mainRotator.stop();
                triggerDecelerateSound();
                currentState = State.STOPPING;
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Each call that returns true starts fresh close coroutines on every fence.
        bool rideIsStopped = ((currentState == State.STOPPING && mainRotator.isStopped()) || (currentState == State.LOADING && loadingProgress >= 1f));
        if (rideIsStopped) closeFences();
        return rideIsStopped;
    }

    /// <summary>
    /// LOADING cycles do not count as finished; only STOPPING does.
    /// </summary>
    public override bool isCycleFinished()
    {
        return currentState == State.STOPPING;
    }

    private void updateArmLoading()
    {
        fanSpeed = 10;
        // 15 s at 60 fps is about 900 ticks. The Hermite curve eases the arm in and out between 0
        // and 180 degrees. From 0.6 onward, which is 9 seconds in, every loading tick triggers the
        // decelerate sound.
        loadingProgress = Mathf.Clamp01(loadingProgress + Time.deltaTime / 15f);
        if (loadingProgress >= 0.6f)
        {
            triggerDecelerateSound();
        }
        // Sets the rotation directly instead of going through the rotator's speed.
        mainRotator.axis.localRotation = Quaternion.Euler(Mathfx.Hermite(0, 180, loadingProgress), 0, 0);
    }

    public override bool canLetMoreGuestsIn()
    {
        // Returns true if any seat of the current gondola is empty.
        for (int i = 0; i < seatsPerGondola; i++)
        {
            if (!seats[nextGondola * seatsPerGondola + i].isOccupied)
            {
                return true;
            }
        }

        return false;
    }

    public override void letGuestIn(StationController stationController, Guest guest)
    {
        Seat nextSeat = null;
        // The search starts at a random seat and wraps around. For example, with rand 7 the seats
        // are checked in the order 7, 8, 9, 0 … 6.
        int rand = UnityEngine.Random.Range(0, seatsPerGondola);
        for (int i = 0; i < seatsPerGondola; i++)
        {
            if (!seats[nextGondola * seatsPerGondola + (rand + i) % seatsPerGondola].isOccupied)
            {
                nextSeat = seats[nextGondola * seatsPerGondola + (rand + i) % seatsPerGondola];
                break;
            }
        }

        makePersonWalkToSeat(guest, stationController, nextSeat);
    }

    public override bool letGuestsOut(StationController stationController)
    {
        for (int i = 0; i < seatsPerGondola; i++)
        {
            // Sends every seat of the current gondola to the exit, occupied or not, and reports
            // completion at once.
            makePersonOnSeatWalkToExit(seats[nextGondola * seatsPerGondola + i], stationController);
        }
        return true;
    }

    public override bool restraintsOpened()
    {
        // Restraint controllers are indexed per gondola, matching nextGondola.
        return restraintControllers[nextGondola].isOpen();
    }

    private void openFences()
    {
        foreach (FenceController fence in fenceControllers)
        {
            StartCoroutine(fence.animateOpen());
        }
    }

    private void closeFences()
    {
        foreach (FenceController fence in fenceControllers)
        {
            StartCoroutine(fence.animateClose());
        }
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
                mainRotator.setMaxSpeed(mainRotatorMaxSpeed * 3);
            }
            else
            {
                mainRotator.setMaxSpeed(mainRotatorMaxSpeed);
            }
        }
    }

    private class SeatSpinner
    {
        private Transform seatSpinnerTransform;
        private Rotator mainRotator;
        /// <summary>
        /// Chosen at random per gondola, between 1.2 and 1.5, so the gondolas swing out of step.
        /// </summary>
        private float seatSpinnerArmLength = UnityEngine.Random.Range(0.4f, 0.5f) * 3;

        private int armAngleOffset;

        private Vector2 pos, prevPos;

        public SeatSpinner(Transform seatSpinnerTransform, Rotator mainRotator, int armAngleOffset)
        {
            this.seatSpinnerTransform = seatSpinnerTransform;
            this.mainRotator = mainRotator;
            this.armAngleOffset = armAngleOffset;
            float armAngle;
            Vector2 armPos = getArmPos(out armAngle);
            // The gondola starts hanging straight down from its pivot. Setting prevPos equal to
            // pos gives it zero starting velocity.
            pos = armPos + Vector2.down * seatSpinnerArmLength;
            prevPos = pos;
        }

        public void integrate(float dt, float prevDt)
        {
            Vector2 prevIter = pos;
            Vector2 g = new Vector2(0, -3.2700002f);
            // A Verlet step for uneven timesteps: velocity is (pos − prevPos) scaled by dt /
            // prevDt and damped by 0.99, and gravity is applied over the average of the two steps.
            pos = pos + (pos - prevPos) * dt/prevDt * 0.99f + g * (dt + prevDt) / 2 * dt;
            float armAngle;
            Vector2 armPos = getArmPos(out armAngle);
            Vector2 dir = pos - armPos;
            // Projecting the point back onto the circle around the arm tip keeps the rod length
            // fixed. The rod's angle minus the arm's angle gives the gondola's local swing.
            pos = armPos + dir.normalized * seatSpinnerArmLength;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            seatSpinnerTransform.localRotation = Quaternion.Euler(angle - armAngle + armAngleOffset, 0, 0);
            prevPos = prevIter;

            // Debug lines of the arm and rod; these only show up in the Unity editor.
            Debug.DrawLine(mainRotator.axis.position, mainRotator.axis.position + new Vector3(armPos.x, armPos.y, 0), Color.gray);
            Debug.DrawLine(mainRotator.axis.position + new Vector3(armPos.x, armPos.y, 0), mainRotator.axis.position + new Vector3(pos.x, pos.y, 0), Color.magenta);
        }

        private Vector2 getArmPos(out float armAngle)
        {
            // Recovers the arm's rotation about x straight from the quaternion components as
            // atan2(2(xw − yz), 1 − 2(x² + z²)), in radians.
            float angle = Mathf.Atan2(2 * mainRotator.axis.localRotation.x * mainRotator.axis.localRotation.w - 2 * mainRotator.axis.localRotation.y * mainRotator.axis.localRotation.z, 1 - 2 * mainRotator.axis.localRotation.x * mainRotator.axis.localRotation.x - 2 * mainRotator.axis.localRotation.z * mainRotator.axis.localRotation.z);
            armAngle = angle * Mathf.Rad2Deg + 180 + 90 + armAngleOffset; // equals localEulerAngles.x - 90 - this.armAngleOffset (for armAngleOffset==180) 
            Vector2 armPos = Vector2.zero;
            // The pivot point in the arm's plane of rotation, 6 units from the main axis.
            armPos.x = armLength * Mathf.Cos(armAngle * Mathf.Deg2Rad);
            armPos.y = armLength * Mathf.Sin(armAngle * Mathf.Deg2Rad);
            return armPos;
        }
    }

    /// <summary>
    /// Animates a fence between the closed pose it had when constructed and that pose turned by
    /// openedAngles.
    /// </summary>
    public class FenceController
    {
        private const float duration = 0.50f;
        private Transform transform;
        private Vector3 openedAngles;
        private Quaternion neutralRotation;

        public FenceController(Transform transform, Vector3 openedAngles)
        {
            this.transform = transform;
            this.openedAngles = openedAngles;
            this.neutralRotation = transform.localRotation;
        }

        private bool reachedClosedState()
        {
            return rotateTo(Vector3.zero);
        }

        private bool reachedOpenedState()
        {
            return rotateTo(openedAngles);
        }

        /// <summary>
        /// Despite its parameter name, this handles both targets. Each frame it slerps dt / 0.5 of
        /// the remaining gap, so it approaches the target gradually, and it reports done once
        /// within 0.5 degrees.
        /// </summary>
        private bool rotateTo(Vector3 closedAngles)
        {
            bool reachedTargetState = true;
            Quaternion currentRotation = transform.localRotation;
            Quaternion targetRotation = neutralRotation * Quaternion.Euler(closedAngles);


            float multiplier = (Time.deltaTime / duration); // reaching desired position after duration seconds
            currentRotation = Quaternion.Slerp(currentRotation, targetRotation, multiplier);

            transform.localRotation = currentRotation;

            // we are not exactly there yet, therefore still lowering the fence
            if (Quaternion.Angle(currentRotation, targetRotation) > 0.5f)
            {
                reachedTargetState = false;
            }
            return reachedTargetState;
        }

        private void setToClosedPosition()
        {
            Quaternion target = neutralRotation;
            transform.localRotation = target;
        }

        private void setToOpenedPosition()
        {
            Quaternion target = neutralRotation * Quaternion.Euler(openedAngles);
            transform.localRotation = target;
        }

        public IEnumerator animateClose()
        {
            // The loop yields one frame at a time while the fence slerps. The fence is then
            // snapped exactly to the target.
            while (!reachedClosedState())
            {
                yield return null;
            }
            setToClosedPosition();
        }

        public IEnumerator animateOpen()
        {
            while (!reachedOpenedState())
            {
                yield return null;
            }
            setToOpenedPosition();
        }
    }
}
