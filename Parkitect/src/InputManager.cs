/*
 * Singleton registry of named key bindings and the groups they are listed under, filled from
 * serialized defaults in OnEnable and extended at runtime through registerKeyMapping and
 * registerKeyGroup. Each mapping is held both in a dictionary by identifier and in a list that
 * keeps registration order for the read-only views. Registering an identifier again replaces the
 * earlier entry. The static queries such as getKey check two key codes per identifier: the one
 * Settings returns for it and the mapping's fixedKeyCode. Either key triggers the action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class InputManager : ScriptableSingleton<InputManager>, IExtractString
{
	/// <summary>
	/// String identifiers passed to the static key queries; each one resolves through Settings and
	/// through the registered mappings.
	/// </summary>
	public const string KeyBuildingIncreaseObjectSize = "BuildingIncreaseObjectSize";
	public const string KeyBuildingDecreaseObjectSize = "BuildingDecreaseObjectSize";
	public const string KeyBuildingChangeHeight = "BuildingChangeHeight";
	public const string KeyBuildingRotateObject = "BuildingRotateObject";
	public const string KeyBuildingSnapToHeight = "BuildingSnapToHeight";
	public const string KeyCameraRotateDrag = "CameraRotateDrag";
	public const string KeyCameraPanDrag = "CameraPanDrag";
	public const string KeyCameraRotateLeft = "CameraRotateLeft";
	public const string KeyCameraRotateRight = "CameraRotateRight";
	public const string KeyCameraMoveLeft = "CameraMoveLeft";
	public const string KeyCameraMoveRight = "CameraMoveRight";
	public const string KeyCameraMoveDown = "CameraMoveDown";
	public const string KeyCameraMoveUp = "CameraMoveUp";
	public const string KeyCameraZoomIn = "CameraZoomIn";
	public const string KeyCameraZoomOut = "CameraZoomOut";
	public const string KeyGeneralCancelAction = "GeneralCancelAction";

	/// <summary>
	/// When set, mappings registered without a group are put into a group named after this mod
	/// entry.
	/// </summary>
	[NonSerialized] public ModManager.ModEntry modContext;
	
	[SerializeField]
	private List<KeyMapping> defaultKeyMappings = new List<KeyMapping>();
	
	[SerializeField]
	private List<KeyGroup> defaultKeyGroups = new List<KeyGroup>();

	/// <summary>
	/// Lookup by identifier, kept in step with registeredKeyMappings by the register and unregister
	/// methods.
	/// </summary>
	[NonSerialized] private Dictionary<string, KeyMapping> keyIdentifierKeyMappingAssoc = new Dictionary<string, KeyMapping>();
	[NonSerialized] private List<KeyMapping> registeredKeyMappings = new List<KeyMapping>(); // cache
	[NonSerialized] private Dictionary<string, KeyGroup> keyGroupIdentifierKeyGroupAssoc = new Dictionary<string, KeyGroup>();
	[NonSerialized] private List<KeyGroup> registeredKeyGroups = new List<KeyGroup>(); // cache
	
	/// <summary>
	/// Registers every serialized default; a later default with the same identifier replaces an
	/// earlier one.
	/// </summary>
	public void OnEnable()
	{
		foreach (KeyMapping k in defaultKeyMappings)
		{
			registerKeyMapping(k);
		}

		foreach (KeyGroup k in defaultKeyGroups)
		{
			registerKeyGroup(k);
		}
	}

	public void registerKeyMapping(KeyMapping keyMapping)
	{
		// A duplicate identifier first removes the old mapping from both collections. The list
		// therefore never holds two entries for one identifier, and the new mapping goes to the
		// end.
		if (keyIdentifierKeyMappingAssoc.ContainsKey(keyMapping.keyIdentifier))
		{
			unregisterKeyMapping(keyMapping.keyIdentifier);
		}

		keyIdentifierKeyMappingAssoc[keyMapping.keyIdentifier] = keyMapping;
		registeredKeyMappings.Add(keyMapping);
		
		// Ungrouped mappings registered under a mod context get a group keyed by the mod's
		// identifier; registering that group again for the next mapping simply replaces it.
		if (String.IsNullOrEmpty(keyMapping.keyGroupIdentifier) && modContext != null)
		{
			KeyGroup keyGroup = new KeyGroup(modContext.mod.Identifier)
			{
				keyGroupName = modContext.mod.Name
			};
			registerKeyGroup(keyGroup);
			keyMapping.keyGroupIdentifier = keyGroup.keyGroupIdentifier;
		}
	}
	
	private void unregisterKeyMapping(string keyIdentifier)
	{
		unregisterKeyMapping(keyIdentifierKeyMappingAssoc[keyIdentifier]);
	}

	public void unregisterKeyMapping(KeyMapping keyMapping)
	{
		// The dictionary entry is removed only if this exact object was in the list; a different
		// object with the same identifier leaves both collections unchanged.
		if (registeredKeyMappings.Remove(keyMapping))
		{
			keyIdentifierKeyMappingAssoc.Remove(keyMapping.keyIdentifier);
		}
	}

	public IList<KeyMapping> getRegisteredKeyMappings()
	{
		return registeredKeyMappings.AsReadOnly();
	}

	
	public void registerKeyGroup(KeyGroup keyGroup)
	{
		if (keyGroupIdentifierKeyGroupAssoc.ContainsKey(keyGroup.keyGroupIdentifier))
		{
			unregisterKeyGroup(keyGroup.keyGroupIdentifier);
		}
		
		keyGroupIdentifierKeyGroupAssoc[keyGroup.keyGroupIdentifier] = keyGroup;
		registeredKeyGroups.Add(keyGroup);
	}
	
	private void unregisterKeyGroup(string keyGroupIdentifier)
	{
		unregisterKeyGroup(keyGroupIdentifierKeyGroupAssoc[keyGroupIdentifier]);
	}

	public void unregisterKeyGroup(KeyGroup keyGroup)
	{
		if (registeredKeyGroups.Remove(keyGroup))
		{
			keyGroupIdentifierKeyGroupAssoc.Remove(keyGroup.keyGroupIdentifier);
		}
	}
	
	public IList<KeyGroup> getKeyGroups()
	{
		return registeredKeyGroups.AsReadOnly();
	}

	public KeyMapping getKeyMapping(string keyIdentifier)
	{
		if (keyIdentifierKeyMappingAssoc.ContainsKey(keyIdentifier))
		{
			return keyIdentifierKeyMappingAssoc[keyIdentifier];
		}
		return null;
	}

	private static KeyCode getMappedKeyCode(string keyIdentifier)
	{
		return Settings.Instance.getKeyMapping(keyIdentifier);
	}

	private static KeyCode getFixedKeyCode(string keyIdentifier)
	{
		KeyMapping keyMapping;
		// Goes through the singleton Instance because this helper is static; unknown identifiers
		// give KeyCode.None.
		return (ScriptableSingleton<InputManager>.Instance.keyIdentifierKeyMappingAssoc.TryGetValue(keyIdentifier, out keyMapping)) ? keyMapping.fixedKeyCode : KeyCode.None;
	}

	public static string getKeyCodeName(KeyCode keyCode)
	{
		if (keyCode == KeyCode.Mouse0)
		{
			return I18N.GetString("Left Mouse");
		}
		else if (keyCode == KeyCode.Mouse1)
		{
			return I18N.GetString("Right Mouse");
		}
		else if (keyCode == KeyCode.Mouse2)
		{
			return I18N.GetString("Middle Mouse");
		}
		else if (keyCode == KeyCode.LeftControl)
		{
			return I18N.GetString("Left Control");
		}
		else if (keyCode == KeyCode.RightControl)
		{
			return I18N.GetString("Right Control");
		}
		else
		{
			string output = keyCode.ToString();
			// The first pass splits between a non-lowercase character and a following capitalised
			// word; the second splits a lowercase letter from the non-lowercase character after
			// it. For example, LeftShift becomes Left Shift and Keypad0 becomes Keypad 0.
			output = Regex.Replace(Regex.Replace(output, @"(\P{Ll})(\P{Ll}\p{Ll})", "$1 $2"), @"(\p{Ll})(\P{Ll})", "$1 $2");
			return output;
		}
	}

	public static bool getKey(string keyIdentifier)
	{
		// True while either the key bound in Settings or the mapping's fixed key is held.
		return Input.GetKey(getMappedKeyCode(keyIdentifier)) || Input.GetKey(getFixedKeyCode(keyIdentifier));
	}

	public static bool getKey(params string[] keyIdentifier)
	{
		// Returns on the first identifier whose mapped or fixed key is held; an empty array gives
		// false.
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if (Input.GetKey(getMappedKeyCode(keyIdentifier[i])) || Input.GetKey(getFixedKeyCode(keyIdentifier[i])))
			{
				return true;
			}
		}
		return false;
	}

	public static bool getKeyDown(string keyIdentifier)
	{
		return Input.GetKeyDown(getMappedKeyCode(keyIdentifier)) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier));
	}

	public static bool getKeyDown(params string[] keyIdentifier)
	{
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if (Input.GetKeyDown(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier[i])))
			{
				return true;
			}
		}
		return false;
	}

	public static bool getKeyUp(string keyIdentifier)
	{
		return Input.GetKeyUp(getMappedKeyCode(keyIdentifier)) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier));
	}

	public static bool getKeyUp(params string[] keyIdentifier)
	{
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if (Input.GetKeyUp(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier[i])))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The two keys cancel each other out, so the result is -1, 0 or +1, and holding both gives 0.
	/// </summary>
	public static int getAxisRaw(string negativeAxisKeyIdentifier, string positiveAxisKeyIdentifier)
	{
		int returnValue = 0;
		if (getKey(negativeAxisKeyIdentifier))
		{
			returnValue--;
		}
		
		if (getKey(positiveAxisKeyIdentifier))
		{
			returnValue++;
		}
		
		return returnValue;
	}

	/// <summary>
	/// Yields the translatable texts of the serialized defaults only, not those of mappings
	/// registered later.
	/// </summary>
	public IEnumerable<object> extractString()
	{
		foreach (KeyMapping keyMapping in defaultKeyMappings)
		{
			yield return keyMapping.keyName;
			yield return keyMapping.keyDescription;
		}

		foreach (KeyGroup keyGroup in defaultKeyGroups)
		{
			yield return keyGroup.keyGroupName;
		}
	}
}
