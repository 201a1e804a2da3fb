/*
 * Asset holding a plain array of other ScriptableObject references.
 */
using UnityEngine;

public class ScriptableObjectContainer : ScriptableObject
{
	public ScriptableObject[] scriptableObjects;
}
