/*
 * Callback for objects that are notified when water changes.
 */
using UnityEngine;

public interface IWaterChangedListener
{
	void onWaterChanged();
}
