/*
 * Builds the control settings tab. Camera sliders and key-rebinding rows are filled from Settings
 * on every enable, while the toggles are filled only once, in Start. The rows are rebuilt each
 * time from InputManager's key groups and registered mappings. Each KeyRebindEntry is kept in a
 * list and subscribed to OnKeySet, so a new binding in one row is passed to every row.
 * Inspector-bound handlers write each change straight back to Settings, and the speed sliders work
 * in tenths, at ten times the stored value.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using TMPro;

namespace Parkitect.UI
{
	public class ControlSettingsTab : MonoBehaviour
	{
		[SerializeField] private Toggle edgeScrollingToggle;
		[SerializeField] private Toggle lockCursorToggle;

		[SerializeField] private Toggle cameraSnapRotationToggle;
		[SerializeField] private Toggle cameraFreeRotationToggle;

		[SerializeField] private Toggle cameraSnapDefaultToggle;
		[SerializeField] private Toggle cameraSnapIsoToggle;
		
		[SerializeField] private Slider panSpeedSlider;
		[SerializeField] private TextMeshProUGUI panSpeedSliderValueLabel;

		[SerializeField] private Slider zoomSpeedSlider;
		[SerializeField] private TextMeshProUGUI zoomSpeedSliderValueLabel;

		[SerializeField] private Slider cameraRotationSpeedSlider;
		[SerializeField] private TextMeshProUGUI cameraRotationSpeedSliderValueLabel;

		[SerializeField] private RectTransform keyRebindingContent;

		private List<KeyRebindEntry> keyRebindEntries = new List<KeyRebindEntry>();

		private void OnEnable()
		{
			// Sliders hold ten times the setting, so a pan speed of 1.3 becomes 13; the handlers
			// below divide by ten again.
			panSpeedSlider.value = Settings.Instance.cameraPanSpeed * 10;
			zoomSpeedSlider.value = Settings.Instance.cameraZoomSpeed * 10;
			cameraRotationSpeedSlider.value = Settings.Instance.cameraRotationSpeed*10;

			// Destroy is deferred to the end of the frame, so the old rows still sit under the
			// content while new ones are appended. The list is cleared so that OnKeySet no longer
			// reaches the old rows.
			foreach (Transform t in this.keyRebindingContent)
				Destroy(t.gameObject);

			keyRebindEntries.Clear();
			
			bool groupHeaderAdded = false;

			bool isFirstGroup = true;
			// Groups are emitted in InputManager's order, and each group finds its mappings by a
			// full scan of the registered mappings. A header is created only once a group has at
			// least one mapping, so empty groups leave no header. The first header shown gets a
			// zero margin.
			foreach (KeyGroup keyGroup in ScriptableSingleton<InputManager>.Instance.getKeyGroups())
			{
				groupHeaderAdded = false;

				foreach (var mapping in ScriptableSingleton<InputManager>.Instance.getRegisteredKeyMappings())
				{
					if (mapping.keyGroupIdentifier != keyGroup.keyGroupIdentifier)
						continue;

					if (groupHeaderAdded == false)
					{
						var go = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindGroupHeaderEntryGO);
						var text = go.GetComponent<TextMeshProUGUI>();
						text.text = I18N.GetString(keyGroup.keyGroupName);

						if (isFirstGroup)
							text.margin = Vector3.zero;

						go.transform.SetParent(this.keyRebindingContent, false);
						groupHeaderAdded = true;
						isFirstGroup = false;
					}

					this.addKeyRebindEntry(mapping);
				}
			}

			// Mappings with a null or empty group identifier are collected last under an "Other"
			// header, which never gets the zeroed margin. A mapping whose non-empty identifier
			// matches no key group gets no row.
			groupHeaderAdded = false;
			foreach (var mapping in ScriptableSingleton<InputManager>.Instance.getRegisteredKeyMappings())
			{
				if (!String.IsNullOrEmpty(mapping.keyGroupIdentifier))
					continue;

				if (groupHeaderAdded == false)
				{
					var go = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindGroupHeaderEntryGO);
					var text = go.GetComponent<TextMeshProUGUI>();
					text.text = I18N.GetString("Other");

					go.transform.SetParent(this.keyRebindingContent, false);
					groupHeaderAdded = true;
				}

				this.addKeyRebindEntry(mapping);
			}
		}

		private void OnDisable()
		{
			// Unsubscribes so that rows which outlive the tab don't call back. OnEnable destroys
			// those rows and subscribes fresh ones.
			foreach (var entry in keyRebindEntries)
				entry.onKeySet -= OnKeySet;
		}

		private void Start()
		{
			edgeScrollingToggle.isOn = Settings.Instance.controlsEdgeScrolling;
			lockCursorToggle.isOn = Settings.Instance.controlsLockCursor;

			// Only the matching toggle is switched on; a mode other than SNAP or FREE leaves both
			// toggles as they are set in the scene.
			if (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.SNAP)
				cameraSnapRotationToggle.isOn = true;
			else if (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.FREE)
				cameraFreeRotationToggle.isOn = true;

			// Only an exact 45 selects the Iso toggle; any other stored angle shows as the default
			// toggle.
			if (Settings.Instance.cameraRotationSnapAngle == 45f)
				cameraSnapIsoToggle.isOn = true;
			else
				cameraSnapDefaultToggle.isOn = true;
		}

		private void addKeyRebindEntry(KeyMapping keyMapping)
		{
			var go = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.keyRebindEntryGO);

			go.setKeyIdentifier(keyMapping.keyIdentifier);

			go.transform.SetParent(this.keyRebindingContent, false);
			go.onKeySet += this.OnKeySet;
			keyRebindEntries.Add(go);
		}

		/// <summary>
		/// Sends the newly bound key to every row's resetKeyIfEquals, including the row that raised
		/// the event.
		/// </summary>
		private void OnKeySet(KeyCode key)
		{
			foreach (var entry in keyRebindEntries)
				entry.resetKeyIfEquals(key);
		}

		/*
		 *	onChanged callbacks
		 */
		public void onEdgeScrollingChanged(bool value)
		{
			Settings.Instance.controlsEdgeScrolling = value;
		}

		public void onCursorLockChanged(bool value)
		{
			Settings.Instance.changeLockCursor(value);
		}

		public void onCameraSnapRotationChanged(bool value)
		{
			// False events are ignored, so the toggle being switched off can't overwrite the mode
			// picked by the other toggle.
			if (value)
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.SNAP;
		}

		public void onCameraFreeRotationChanged(bool value)
		{
			if (value)
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.FREE;
		}

		public void onCameraSnapAngleDefaultChanged(bool value)
		{
			if (value)
				Settings.Instance.changeCameraRotationSnapAngle(26.57f);
		}

		public void onCameraSnapAngleIsoChanged(bool value)
		{
			if (value)
				Settings.Instance.changeCameraRotationSnapAngle(45f);
		}

		public void onPanSpeedValueChanged(float value)
		{
			// Converts back from tenths and rounds to one decimal, so slider 13 stores 1.3 and
			// shows "1.3".
			value = (float)(Math.Round(value / 10f, 1));
			Settings.Instance.cameraPanSpeed = value;
			panSpeedSliderValueLabel.text = value.ToString();
		}

		public void onZoomSpeedValueChanged(float value)
		{
			value = (float)(Math.Round(value / 10f, 1));
			Settings.Instance.cameraZoomSpeed = value;
			zoomSpeedSliderValueLabel.text = value.ToString();
		}

		public void onRotationSpeedValueChanged(float value)
		{
			value = (float)(Math.Round(value / 10f, 1));
			Settings.Instance.cameraRotationSpeed = value;
			cameraRotationSpeedSliderValueLabel.text = value.ToString();
		}
	}
}
