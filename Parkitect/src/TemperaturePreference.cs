/*
 * A temperature preference: none, cold or hot.
 */
using UnityEngine;

public enum TemperaturePreference
{
	NONE,
	COLD,
	HOT
}
