/*
 * Base for displays that hold a station's ride start until isReady() returns true.
 */
using UnityEngine;

public abstract class StationStateDisplay : MonoBehaviour
{
    public StationController stationController;
	
	public abstract bool isReady();
}
