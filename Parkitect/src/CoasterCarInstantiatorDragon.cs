/*
 * Gives the first two and last two cars their own prefabs; other cars use the base choice.
 */
using UnityEngine;

public class CoasterCarInstantiatorDragon : CoasterCarInstantiator
{
	public Vehicle tailVehicleGO;

	public Vehicle leadVehicleGO;

	public Vehicle rearVehicleGO;

	public override Vehicle getVehicleGO(int carNumber, int trainLength)
	{
		if (carNumber == 0)
		{
			return frontVehicleGO;
		}
		if (carNumber == 1)
		{
			return leadVehicleGO;
		}
		// With trainLength 3, car 1 returns leadVehicleGO before this check is reached.
		if (carNumber == trainLength - 2)
		{
			return rearVehicleGO;
		}
		if (carNumber == trainLength - 1)
		{
			return tailVehicleGO;
		}
		return base.getVehicleGO(carNumber, trainLength);
	}
}
