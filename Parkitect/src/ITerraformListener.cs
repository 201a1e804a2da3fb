/*
 * Callback for objects that are notified after terraforming.
 */
using UnityEngine;

public interface ITerraformListener
{
	void onTerraformed();
}
