/*
 * Tile listener tied to a GameObject, called when its tile is terraformed.
 */
using UnityEngine;

public interface ITileListenerTerraformingChange
{
	GameObject gameObject{ get; }

	void onTileTerraformed();
}
