/*
 * Holds one path style's data: identifier, display name, material, hand rail and platform tile
 * pieces, spawn and despawn sounds, default queue sign and optional custom colors.
 */
using UnityEngine;

[System.Serializable]
public class PathStyle {
	public string identifier;
	public string name;
	public bool spawnTilesOnPlatforms = true;
	public Material material;

	public GameObject handRailGO;
	public GameObject handRailRampGO;
	public GameObject handRailRampHalfGO;

	public PathTileMapper platformTileMapper;

	public CaldavoEvent spawnSound;
	public CaldavoEvent spawnLastSound;
	public CaldavoEvent despawnSoundEvent;

	public PathTextSign defaultQueueSignGO;

	public Color[] customColors;
}
