/*
 * Asset grouping voice-over CaldavoEvent references, one per vocal reaction, so other code can
 * reach each by field name from one shared object.
 */
using UnityEngine;

public class VOContainer : ScriptableObject
{
	public CaldavoEvent barf;

	public CaldavoEvent barfLong;

	public CaldavoEvent buildup;

	public CaldavoEvent cheer;

	public CaldavoEvent cough;

	public CaldavoEvent disappointed;

	public CaldavoEvent feelingSick;

	public CaldavoEvent gottaPee;

	public CaldavoEvent happy;

	public CaldavoEvent huh;

	public CaldavoEvent laugh;

	public CaldavoEvent murmur;

	public CaldavoEvent scream;

	public VOContainer()
	{
	}
}
