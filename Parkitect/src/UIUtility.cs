/*
 * Decides whether mouse and keyboard input should reach the game world rather than the UI.
 * isMouseUsable combines four checks: the active mouse tool's disallowed features, the game input
 * lock, any open modal window, and isMouseOverUIElement.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Parkitect.UI;

public abstract class UIUtility
{
	public static bool isMouseOverUIElement()
	{
		EventSystem current = EventSystem.current;
		if (current == null)
		{
			return false;
		}
		// An IMGUI control that currently holds the mouse counts as UI under the pointer.
		if (GUIUtility.hotControl > 0)
		{
			return true;
		}
		if (current.IsPointerOverGameObject())
		{
			AdvancedInputModule advancedInputModule = current.currentInputModule as AdvancedInputModule;
			if (advancedInputModule != null)
			{
				GameObject gameObject = advancedInputModule.GameObjectUnderPointer();
				if (gameObject == null)
				{
					return false;
				}
				// An element without NonBlockingUIElement always blocks. An element with it stops
				// blocking when the active tool disallows any of the game features that element
				// uses.
				NonBlockingUIElement component = gameObject.GetComponent<NonBlockingUIElement>();
				if (component == null)
				{
					return true;
				}
				IMouseTool activeMouseTool = GameController.Instance.getActiveMouseTool();
				if (activeMouseTool != null && (activeMouseTool.getDisallowedFeatures() & component.usedGameFeatures) != GameController.GameFeature.NONE)
				{
					return false;
				}
				return true;
			}
			else
			{
				// With any other input module, any UI under the pointer blocks.
				return true;
			}
		}
		return false;
	}

	public static bool isMouseUsable(GameController.GameFeature feature)
	{
		IMouseTool activeMouseTool = GameController.Instance.getActiveMouseTool();
		// A tool that disallows the requested feature makes the mouse unusable before any of the
		// other checks run.
		if (activeMouseTool != null && (activeMouseTool.getDisallowedFeatures() & feature) != GameController.GameFeature.NONE)
		{
			return false;
		}
		return !GameController.Instance.isGameInputLocked() && !isMouseOverUIElement() && !UIWindowsController.Instance.isModalWindowOpen();
	}

	public static bool isMouseUsable()
	{
		return UIUtility.isMouseUsable(GameController.GameFeature.NONE);
	}

	public static bool isInputFieldFocused()
	{
		EventSystem current = EventSystem.current;
		if (current == null)
		{
			return false;
		}
		
		GameObject selectedGo = current.currentSelectedGameObject;
		if (selectedGo == null)
		{
			return false;
		}
		
		// TextMeshPro fields are checked before the legacy InputField. A field that is selected
		// but not focused returns false.
		var tmpInputField = selectedGo.GetComponent<TMPro.TMP_InputField>();
		if (tmpInputField != null)
		{
			return tmpInputField.isFocused;
		}
		
		var standardInputField = selectedGo.GetComponent<UnityEngine.UI.InputField>();
		if (standardInputField != null)
		{
			return standardInputField.isFocused;
		}
		
		return false;
	}
}
