/*
 * Shows one key action and lets the player rebind it. setKeyIdentifier loads the action's name,
 * description and rebind permission from InputManager. toggleIsListening switches capture mode,
 * during which Update takes the next key pressed, stores it in Settings.Instance and refreshes the
 * label. resetKey, clearKey and resetKeyIfEquals write the default key or KeyCode.None instead,
 * and onKeySet hands subscribers a captured or reset key before Settings stores it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class KeyRebindEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI keyName;
		[SerializeField] private TextMeshProUGUI keyDescription;
		[SerializeField] private Button rebindButton;
		[SerializeField] private Button resetButton;
		[SerializeField] private Button clearButton;

		private bool isListening = false;

		private string keyIdentifier;

		public void setKeyIdentifier(string keyIdentifier)
		{
			this.keyIdentifier = keyIdentifier;
			KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
			if(keyMapping.keyName != null)
				this.keyName.text = I18N.GetString(keyMapping.keyName);
			if (keyMapping.keyDescription != null)
				this.keyDescription.text = I18N.GetString(keyMapping.keyDescription);

			rebindButton.interactable = keyMapping.canRebind;
			// When the key cannot be rebound, the clear button is hidden by making its canvas
			// group transparent and is made non-interactable.
			var clearCanvasGroup = clearButton.GetComponent<CanvasGroup>();
			if (!keyMapping.canRebind)
			{
				clearCanvasGroup.alpha = 0;
				clearButton.interactable = false;
			}
			updateKeyUI();
		}

		private void updateKeyUI()
		{
			KeyCode key = Settings.Instance.getKeyMapping(this.keyIdentifier);
			this.rebindButton.GetComponentInChildren<TextMeshProUGUI>().text = InputManager.getKeyCodeName(key);

			var resetCanvasGroup = resetButton.GetComponent<CanvasGroup>();
			// The reset button is hidden and disabled while the bound key equals InputManager's
			// default.
			if (key == ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode)
			{
				resetCanvasGroup.alpha = 0f;
				resetCanvasGroup.interactable = false;
			}
			else
			{
				resetCanvasGroup.alpha = 1f;
				resetCanvasGroup.interactable = true;
			}
		}

		private void Update()
		{
			// A left click on the rebind button returns early, so the click that starts or cancels
			// listening is not rejected below as a reserved key.
			if (Input.GetMouseButtonDown(0) && UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(rebindButton.GetComponent<RectTransform>(), Input.mousePosition))
				return;

			if (!isListening)
				return;

			// The left and right mouse buttons can never be bound; pressing one shows an error and
			// listening continues.
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				ErrorMessageController.showErrorMessage(I18N.GetString("This key is reserved and can not be used for anything else."));
				return;
			}

			// Checks every KeyCode in enum order and takes the first one pressed this frame; other
			// keys pressed in the same frame are ignored.
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			{
				if (Input.GetKeyDown(key))
				{
					if(this.onKeySet != null)
						this.onKeySet(key);
					Settings.Instance.setKeyMapping(this.keyIdentifier,key);
					updateKeyUI();
					isListening = false;
					break;
				}
			}
		}

		public void toggleIsListening()
		{
			isListening = !isListening;
			if (isListening)
			{
				this.rebindButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Press key to rebind or click here to cancel...");
			}
			else
			{
				updateKeyUI();
			}
		}

		public void resetKey()
		{
			var key = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier).defaultKeyCode;
			if(this.onKeySet != null)
				this.onKeySet(key);
			Settings.Instance.setKeyMapping(this.keyIdentifier, key);
			updateKeyUI();
		}

		public void clearKey()
		{
			Settings.Instance.setKeyMapping(this.keyIdentifier, KeyCode.None);
			updateKeyUI();
		}

		/// <summary>
		/// Unbinds this entry, leaving it at KeyCode.None, when it currently holds the given key.
		/// </summary>
		public void resetKeyIfEquals(KeyCode key)
		{
			if (Settings.Instance.getKeyMapping(this.keyIdentifier) == key)
				clearKey();
		}

		/// <summary>
		/// Update and resetKey invoke it with the new key before Settings is written; clearKey does
		/// not invoke it.
		/// </summary>
		public delegate void OnKeySetHandler(KeyCode key);
		public OnKeySetHandler onKeySet;
	}
}
