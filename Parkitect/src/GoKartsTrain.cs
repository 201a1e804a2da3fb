/*
 * Simulates a go-kart driver on a looping multi-lane track. Driving skills are rolled on leaving a
 * station, or in Initialize for deserialized karts. Skill depends on how well the driver's
 * intensity bracket matches the ride and on their tiredness. Each tick sets targetVelocity from
 * how sharply the track bends a short look-ahead distance ahead, then caps it at the speed of the
 * nearest kart ahead in the same lane once inside keepDistance. On straight segments a kart may
 * switch lanes, and repositionCars eases it sideways over the change. Two countdowns re-roll a
 * speed factor and decide when a lane change may happen.
 */
using UnityEngine;
using System;
using Parkitect.UI;

public class GoKartsTrain : Train
{

	/// <summary>
	/// Per-driver skill values. setDrivingSkills overwrites them, and these defaults only apply
	/// until then.
	/// </summary>
	private float lookAheadDist = 5;
	private float curveBrake = 180;
	private float acceleration = 1;
	private float keepDistance = 0.5f;
	private float maxVelocity = 1;

    private float changeVelocityCountdown;
    private float changeLaneCountdown;

    private const float laneChangeSafetyDistance = 0.75f;

    private bool changingLane;
    private float changeLaneProgress;

    private bool canChangeLane;

    

    private void setDrivingSkills()
    {
        Person driver = GetComponentInChildren<Person>();
        
        // Without a seated Person, performance is a random value from 0 to 1.
        float driverPerformance = UnityEngine.Random.value;
        if (driver != null)
        {
            // Performance is the bracket match times a factor that falls from 1 to 0.75 as
            // Tiredness goes from 0 to 1. For example, match 0.8 and tiredness 0.5 give 0.8 ×
            // 0.875 = 0.7. The constant laneChangeSafetyDistance is reused here as that 0.75.
            driverPerformance = track.TrackedRide.calculateIntensityBracketMatch(driver) * Mathf.Lerp(1f, laneChangeSafetyDistance, driver.Tiredness);
            // Two specific driver names get fixed high performance.
            if(driver.hasName("Sebastian", "Vettel"))
            {
                driverPerformance = 1f;
            }else if(driver.hasName("Lewis", "Hamilton"))
            {
                driverPerformance = 0.95f;
            }
           
        }

        // At performance 1 every range collapses to the best value: look-ahead 3, curve brake 200,
        // acceleration 1, keep distance 0.5. At performance 0 the ranges are 3 to 10, 140 to 200,
        // 0.3 to 1 and 0.5 to 1.2.
        lookAheadDist = UnityEngine.Random.Range(3f, 3f + 7f * (1f - driverPerformance));
        curveBrake = UnityEngine.Random.Range(200f - 60 * (1f - driverPerformance), 200f);
        acceleration = UnityEngine.Random.Range(1f - 0.7f * (1f - driverPerformance), 1f);
        keepDistance = UnityEngine.Random.Range(0.5f, 0.5f + 0.7f * (1f - driverPerformance));
        updateChangeLaneCountdown();
        changeVelocity();
    }

    public override void Initialize()
    {
        base.Initialize();
        if (isDeserialized)
        {
            setDrivingSkills();
        }

        NumberPlate numberPlate = GetComponentInChildren<NumberPlate>();
        if(numberPlate != null)
        {
            numberPlate.setNumber(trainNumber + 1);
        }
    }

    public override void leaveStation(StationController stationController)
    {
        base.leaveStation(stationController);
        setDrivingSkills();
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        
        // The tangent is sampled at velocity / lookAheadDist along the kart's lane, so a smaller
        // lookAheadDist looks further ahead at the same speed.
        Vector3 tangentPoint = track.getTangentPoint(track.getTForDistance(currentTrackPosition, velocity / lookAheadDist, lane));

        
        // This is the angle in degrees between the lead car's heading and the tangent ahead, used
        // as the curve's sharpness.
        float curveBrakingFactor = Vector3.Angle(cars[0].transform.forward, tangentPoint);

        // For example, a 90° angle with curveBrake 180 gives a factor of 0.5. The factor never
        // drops below 0.1 and is then scaled by the 0.7 to 1 speed factor.
        targetVelocity = track.TrackedRide.targetVelocity * Mathf.Max(0.1f, 1 - curveBrakingFactor / curveBrake) * maxVelocity;

        // Lane changes are allowed only while the track ahead bends less than 10°.
        canChangeLane = curveBrakingFactor < 10f;

        Train nearestTrainInCurrentLane = null;
        float distance = float.MaxValue;
        for (int i = 0; i < track.trains.Count; i++)
        {
            Train otherTrain = track.trains[i];
            if (otherTrain == this || otherTrain.lane != lane) {
                continue;
            }
            float trackPositionOfOtherTrain = otherTrain.currentTrackPosition;
            float trackPositionOfMe = currentTrackPosition;
            // Track positions count segments around a loop, so a kart positioned behind is
            // unwrapped one lap forward. For example, with 20 segments, me at 18 and the other at
            // 2, the distance is 22 − 18 = 4.
            if (trackPositionOfOtherTrain < trackPositionOfMe)
            {
                trackPositionOfOtherTrain += track.trackSegments.Count;
            }
           
            float curDist = trackPositionOfOtherTrain - trackPositionOfMe;
            if (curDist < distance)
            {
                distance = curDist;
                nearestTrainInCurrentLane = otherTrain;
            }
        }
        
        if (nearestTrainInCurrentLane != null)
        {
            // This is the point ahead at the lead car's front offset plus keepDistance. If it
            // passes the back of the nearest kart ahead, this kart's target is capped at that
            // kart's velocity.
            float mySmartTrackPosition = track.getTForDistance(currentTrackPosition, cars[0].offsetFront + keepDistance, lane);
          
            if (mySmartTrackPosition < currentTrackPosition)
            {
                mySmartTrackPosition += track.trackSegments.Count;
            }

            float otherTrainPosition = nearestTrainInCurrentLane.currentBackFramePosition;
            if (otherTrainPosition < currentTrackPosition)
            {
                otherTrainPosition += track.trackSegments.Count;
            }
            if (mySmartTrackPosition > otherTrainPosition)
            { 
                targetVelocity = Mathf.Min(targetVelocity, nearestTrainInCurrentLane.velocity);
            }

        }
        
        if (changingLane)
        {
            // Progress grows with velocity relative to the ride's target velocity. At target
            // speed, a change takes 0.5 s.
            changeLaneProgress = Mathf.Clamp01(changeLaneProgress + deltaTime * velocity / track.TrackedRide.targetVelocity * 2f);
            if (changeLaneProgress >= 1f)
            {
                changingLane = false;
                updateChangeLaneCountdown();
            }
        }
        

        if (changeVelocityCountdown < 0)
        {
            changeVelocity();
        }

        // The countdowns keep decreasing past zero. A negative changeLaneCountdown stays eligible
        // until a finished lane change restarts it.
        changeLaneCountdown -= deltaTime;
        changeVelocityCountdown -= deltaTime;
    }

    public override void repositionCars(float deltaTime)
    {
        base.repositionCars(deltaTime);

        if (changingLane)
        {
            // Lanes are 1-based, and lane % 2 + 1 swaps 1 and 2.
            int otherLane = lane % 2 + 1;
            float changeLaneDistance = track.TrackedRide.laneOffsets[lane - 1] - track.TrackedRide.laneOffsets[otherLane - 1];
            Vector3 normal = track.getNormalPoint(currentTrackPosition);
            Vector3 tangent = track.getTangentPoint(currentTrackPosition);
            Vector3 orthogonalNormal = Vector3.Cross(normal, tangent).normalized;
            // lane has already been switched, so the base places the kart on its new lane. This
            // offset fades from the full lane gap at progress 0 to nothing at progress 1, which
            // eases the kart sideways.
            transform.position -= orthogonalNormal * Mathfx.Hermite(changeLaneDistance, 0, changeLaneProgress);
        }
    }

    private void changeVelocity()
    {
        changeVelocityCountdown = UnityEngine.Random.Range(5f, 15f);
        maxVelocity = UnityEngine.Random.Range(0.7f, 1f);
    }

    private void updateChangeLaneCountdown()
    {
        changeLaneCountdown = UnityEngine.Random.Range(5f, 15f);
    }

    protected override void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment)
    {
        base.onReachedNewTrackSegment(oldSegment, newSegment);
        // Once any racer has finished, karts entering a station never change lanes.
        if(newSegment is Station && track.TrackedRide.finishedRacers > 0)
        {
            return;
        }
        int otherLane = lane % 2 + 1;
        // A change also needs a 1-in-3 roll, a straight segment, and no kart in the other lane
        // within laneChangeSafetyDistance.
        if (canChangeLane && !changingLane && changeLaneCountdown < 0 && UnityEngine.Random.Range(0, 3) == 0 && newSegment is Straight4 && getCollidingTrain(otherLane, laneChangeSafetyDistance) == null)
        {
            lane = otherLane;
            changeLaneProgress = 0f;
            changingLane = true;
        }
    }

	protected override float getPoweredAcceleration()
	{
        // Below target, the kart accelerates at the ride's rate times the driver's acceleration
        // skill. Otherwise it brakes at twice the ride's rate.
        if (velocity < targetVelocity)
        {
            return track.TrackedRide.accelerationVelocity * acceleration;
        }
        else
        {
            return -track.TrackedRide.accelerationVelocity * 2f;
        }
	}
}
