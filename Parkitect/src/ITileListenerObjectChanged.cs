/*
 * Tile listener tied to a GameObject, called when a tile's object changes.
 */
using UnityEngine;

public interface ITileListenerObjectChanged
{
	GameObject gameObject{ get; }

	void onTileObjectChanged();
}
