/*
 * Models an alpine coaster train whose rider may slow it down at random. When the train starts
 * DRIVING, it remembers the person in the first occupied front seat. On each braking pass, a train
 * with a rider and a trainNumber other than 0 does one of two things. If it is already braking, it
 * keeps slowing to a chosen speed. If not, it rolls a chance to start braking, and that chance
 * grows with speed and with the rider's MaxIntensity.
 */
using UnityEngine;

public class AlpineCoasterTrain : Train
{
    private Person person;
    private bool isBraking;
    private float brakeToVelocity;


    protected override void changeState(State newState)
    {
        base.changeState(newState);
        if (newState == State.DRIVING)
        {
            person = null;
            // Only seat 0 of each car is checked, and the first occupied one wins. If every car is
            // empty, person stays null and braking is skipped.
            foreach (Car car in cars)
            {
                if (car.seats[0].isOccupied)
                {
                    person = car.seats[0].occupiedByPerson;
                    break;
                }
            }
        }
    }


    protected override void applyBrakes(float deltaTime)
    {
        base.applyBrakes(deltaTime);
        if (person == null || trainNumber == 0)
        {
            return;
        }
        if (isBraking)
        {
            if (Mathf.Abs(velocity) > brakeToVelocity)
            {
                // Velocity decays by 10% of itself per second, so it slows exponentially. For
                // example, at 20 with deltaTime 0.02 it loses 0.04 this step.
                velocity -= velocity * 0.1f * deltaTime;
            }
            else
            {
                isBraking = false;
            }
        }
        else
        {
            // InverseLerp clamps speed to 0..1 of the ride's maximum. At full maximum speed with
            // MaxIntensity 1, the chance per call is 0.5.
            float chance = Mathf.InverseLerp(0f, track.TrackedRide.maximumVelocity, velocity) * person.MaxIntensity * 0.5f;
            if (velocity > track.TrackedRide.maximumVelocity * 0.5f && Random.value < chance)
            {
                isBraking = true;
                // The target is velocity scaled by 0.5 to 1 (from the rider's intensity), plus a
                // random 0 to about 2.78, but never below a quarter of the maximum. For example,
                // velocity 20 and intensity 0 give 10 to 12.78, but with a maximum of 60 the floor
                // of 15 applies.
                brakeToVelocity = Mathf.Max(track.TrackedRide.maximumVelocity * 0.25f, velocity * Mathf.Lerp(0.5f, 1f, person.MaxIntensity) + Random.value * 10f * 0.2777778f);
            }
        }
    }
}
