/*
 * Serializable data for one bindable action and for the group it is listed under. InputManager
 * looks mappings up by keyIdentifier and groups by keyGroupIdentifier.
 */
using UnityEngine;

[System.Serializable]
public class KeyMapping
{
	public string keyName;
	[Multiline]
	public string keyDescription;
	public string keyIdentifier;
	public string keyGroupIdentifier;
	public bool canRebind = true;
	public KeyCode defaultKeyCode;
	/// <summary>
	/// Checked alongside the binding from Settings, so this key works however the action is
	/// rebound.
	/// </summary>
	public KeyCode fixedKeyCode;

	public KeyMapping(string keyIdentifier, KeyCode defaultKeyCode, KeyCode fixedKeyCode)
	{
		this.keyIdentifier = keyIdentifier;
		this.defaultKeyCode = defaultKeyCode;
		this.fixedKeyCode = fixedKeyCode;
	}
}

[System.Serializable]
public class KeyGroup
{
	public string keyGroupName;
	public string keyGroupIdentifier;

	public KeyGroup(string keyGroupIdentifier)
	{
		this.keyGroupIdentifier = keyGroupIdentifier;
	}
}
