/*
 * Receives a callback when supports move, and exposes its Unity GameObject.
 */
using UnityEngine;

public interface ISupportsMovedListener
{
	void onSupportsMoved();

	GameObject gameObject{ get; }
}
