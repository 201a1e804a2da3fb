/*
 * Uses the rear prefab for the last car, but only when the train has more than one car.
 */
using UnityEngine;

public class CoasterCarInstantiatorFrontMiddleBack : CoasterCarInstantiator
{
	public Vehicle rearVehicleGO;

	public override Vehicle getVehicleGO(int carNumber, int trainLength)
	{
		if (trainLength > 1 && carNumber == trainLength - 1)
		{
			return rearVehicleGO;
		}
		return base.getVehicleGO(carNumber, trainLength);
	}
}
