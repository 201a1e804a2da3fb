/*
 * Asset holding a plain array of GameObject references.
 */
using UnityEngine;

public class GameObjectContainer : ScriptableObject
{
	public GameObject[] gameObjects;
}
