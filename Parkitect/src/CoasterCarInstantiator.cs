/*
 * Describes a car type as an asset: display name, vehicle prefabs, rain protection, train length
 * limits and seat configurations. instantiateVehicle asks the virtual getVehicleGO which prefab a
 * car position uses and clones it at the origin, so subclasses change the choice per position.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class CoasterCarInstantiator : ReferenceableScriptableObject, IExtractString
{
	public string displayName;

	public Vehicle frontVehicleGO;

	public Vehicle vehicleGO;

	[Range(0f, 1f)]
	public float rainProtection;

	[Header("Train Settings")]
	public int defaultTrainLength = 1;

	public int minTrainLength = 1;

	public int maxTrainLength = 1;

	public AttractionSeatConfiguration[] seatConfigurations = new AttractionSeatConfiguration[1]
	{
		new AttractionSeatConfiguration()
	};

	public Vehicle instantiateVehicle(int carIndex = 0, int trainLength = 1)
	{
		Vehicle result = Object.Instantiate(getVehicleGO(carIndex, trainLength), Vector3.zero, Quaternion.identity);
		return result;
	}

	public virtual Vehicle getVehicleGO(int carIndex = 0, int trainLength = 1)
	{
		// The front prefab is optional; when it is unassigned, car 0 uses vehicleGO like every
		// other car.
		if (carIndex == 0 && frontVehicleGO != null)
		{
			return frontVehicleGO;
		}
		return vehicleGO;
	}

	public string getDisplayName()
	{
		return I18N.GetString(displayName);
	}

	public IEnumerable<object> extractString()
	{
		yield return displayName;
	}
}
