using UnityEngine;

public abstract class VehicleRide : Attraction
{
}
