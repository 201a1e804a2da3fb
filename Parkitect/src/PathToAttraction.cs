/*
 * Exposes a station controller and an integer distance to the entrance.
 */
using UnityEngine;

public interface PathToAttraction
{
	StationController getStationController();

	int distanceToEntrance { get; }
}
