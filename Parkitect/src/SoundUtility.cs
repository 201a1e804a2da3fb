/*
 * Empty component with no behaviour beyond a parameterless constructor.
 */
using UnityEngine;

public class SoundUtility : MonoBehaviour
{

	public SoundUtility()
	{
	}
}
