/*
 * Large debug window whose controls write directly to global flags, player settings, Unity's time
 * scale, park money, guest need multipliers and the weather, and store each control's value back
 * on every draw. Buttons despawn all guests or all people, toggle rain and storm, post test
 * notifications, hide or show trees, and give every guest a trash item. Only testNotification and
 * treesEnabled are kept by the window between draws. Everything else is read from and written to
 * shared game state each time the window draws.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class DebugSettingsMenu : DebugWindow
{
	private string testNotification = string.Empty;

	private bool treesEnabled = true;

	protected override void drawUI()
	{
		GUIStyle headerStyle = new GUIStyle(GUI.skin.label);
		headerStyle.fontStyle = FontStyle.Bold;
		GameController.Instance.park.settings.resourcesEnabled = GUILayout.Toggle(GameController.Instance.park.settings.resourcesEnabled, "Resource System");
		Global.CAN_BUILD_OUTSIDE_PARKBOUNDS = GUILayout.Toggle(Global.CAN_BUILD_OUTSIDE_PARKBOUNDS, "Build outside Park");
		// The toggle reads Global.DRAW_COORDS_AT_MOUSE but writes through
		// setMouseInspectorEnabled, which is called on every draw with the current value.
		bool on = GUILayout.Toggle(Global.DRAW_COORDS_AT_MOUSE, "Draw Coordinates (Mouse)");
		gameController.setMouseInspectorEnabled(on);
		Global.USE_RUNTIME_BATCHER = GUILayout.Toggle(Global.USE_RUNTIME_BATCHER, "Auto-batch meshes");
		Global.CULL_ONSCREEN = GUILayout.Toggle(Global.CULL_ONSCREEN, "Cull on-screen");
		GUILayout.Space(20f);
		GUILayout.Label("Peeps", headerStyle);
		Global.PERSON_SPAWN = GUILayout.Toggle(Global.PERSON_SPAWN, "Spawn Guests");
		Global.PERSON_FOOTPRINTS_ENABLED = GUILayout.Toggle(Global.PERSON_FOOTPRINTS_ENABLED, "Leave Footprints");
		Global.PERSON_HEADLOOK_ENABLED = GUILayout.Toggle(Global.PERSON_HEADLOOK_ENABLED, "People look around");
		Global.PERSON_USE_BAKED_ANIMATIONS = GUILayout.Toggle(Global.PERSON_USE_BAKED_ANIMATIONS, "Use baked animations");
		Global.PERSON_FORCE_BAKED_ANIMATIONS = GUILayout.Toggle(Global.PERSON_FORCE_BAKED_ANIMATIONS, "Force use baked animations");
		Global.GUESTS_LIKE_EVERY_RIDE = GUILayout.Toggle(Global.GUESTS_LIKE_EVERY_RIDE, "Guests like every ride");
		if (GUILayout.Button("Despawn all Guests"))
		{
			IList<Guest> guests = this.gameController.park.getGuests();
			// Walking from the end keeps the loop valid if Kill removes entries from this list.
			for (int guestIndex = guests.Count - 1; guestIndex >= 0; guestIndex--)
			{
				guests[guestIndex].Kill();
			}
		}
		if (GUILayout.Button("Despawn all People"))
		{
			IList<Person> people = this.gameController.park.getPeople();
			for (int personIndex = people.Count - 1; personIndex >= 0; personIndex--)
			{
				people[personIndex].Kill();
			}
		}
		GUILayout.Space(20f);
		GUILayout.Label("Rides", headerStyle);
		Global.NO_TRACKBUILDER_RESTRICTIONS = GUILayout.Toggle(Global.NO_TRACKBUILDER_RESTRICTIONS, "No trackbuilder restrictions");
		Global.RIDE_LIGHTS_ENABLED = GUILayout.Toggle(Global.RIDE_LIGHTS_ENABLED, "Ride lights");
		GUILayout.Space(20f);
		GUILayout.Label("Controls", headerStyle);
		GUILayout.Label("Camera Pan Speed " + Settings.Instance.cameraPanSpeed.ToString("F2"));
		// The slider value is rounded to two decimals: 0.456 becomes 45.6, which rounds to 46 and
		// is stored as 0.46.
		Settings.Instance.cameraPanSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraPanSpeed, 0f, 1f) * 100f) / 100f;
		GUILayout.Label("Camera Rotation Speed " + Settings.Instance.cameraRotationSpeed.ToString("F2"));
		Settings.Instance.cameraRotationSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraRotationSpeed, 0f, 1f) * 100f) / 100f;
		GUILayout.Label("Camera Zoom Speed " + Settings.Instance.cameraZoomSpeed.ToString("F2"));
		Settings.Instance.cameraZoomSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraZoomSpeed, 0f, 1f) * 100f) / 100f;
		Global.CONTROL_ZOOM_UNLOCKED = GUILayout.Toggle(Global.CONTROL_ZOOM_UNLOCKED, "Unlocked zoom range");
		GUILayout.Space(20f);
		GUILayout.Label("Globals", headerStyle);
		GUILayout.Label("Time Scale x" + Time.timeScale.ToString("F2"));
		// The slider runs from 0 to 3; at 0, Unity's scaled time stops.
		Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 0f, 3f);
		GUILayout.Label("Spawn delay " + Global.PERSON_SPAWN_DELAY.ToString("F2"));
		// The lower bound of 0.001 keeps the spawn delay above zero.
		Global.PERSON_SPAWN_DELAY = GUILayout.HorizontalSlider(Global.PERSON_SPAWN_DELAY, 0.001f, 3f);
		GUILayout.Label("Money", headerStyle);
		int result;
		int currentMoney = Mathf.RoundToInt(GameController.Instance.park.parkInfo.money);
		// If the text does not parse, TryParse sets result to 0, so clearing the field sets money
		// to 0. setMoney is called only when the value differs from the rounded balance.
		int.TryParse(GUILayout.TextField(currentMoney.ToString()), out result);
		if (result != currentMoney)
		{
			GameController.Instance.park.parkInfo.setMoney(result);
		}
		GUILayout.Label("Nausea x" + Global.PERSON_NAUSEA_MULTIPLICATOR.ToString("F2"));
		Global.PERSON_NAUSEA_MULTIPLICATOR = GUILayout.HorizontalSlider(Global.PERSON_NAUSEA_MULTIPLICATOR, 0f, 5f);
		GUILayout.Label("Hunger");
		// TryParse writes straight into the global, so text that does not parse, such as an empty
		// field, stores 0. The same holds for the four fields below.
		float.TryParse(GUILayout.TextField(Global.PERSON_HUNGER_MULTIPLICATOR.ToString()), out Global.PERSON_HUNGER_MULTIPLICATOR);
		GUILayout.Label("Thirst");
		float.TryParse(GUILayout.TextField(Global.PERSON_THIRST_MULTIPLICATOR.ToString()), out Global.PERSON_THIRST_MULTIPLICATOR);
		GUILayout.Label("Tiredness");
		float.TryParse(GUILayout.TextField(Global.PERSON_TIREDNESS_MULTIPLICATOR.ToString()), out Global.PERSON_TIREDNESS_MULTIPLICATOR);
		GUILayout.Label("Happiness");
		float.TryParse(GUILayout.TextField(Global.PERSON_HAPPINESS_MULTIPLICATOR.ToString()), out Global.PERSON_HAPPINESS_MULTIPLICATOR);
		GUILayout.Label("Walkspeed");
		float.TryParse(GUILayout.TextField(Global.PERSON_SPEED_MULTIPLICATOR.ToString()), out Global.PERSON_SPEED_MULTIPLICATOR);
		GUILayout.Label("Weather");
		if (GUILayout.Button("Toggle Rain"))
		{
			GameController.Instance.park.weatherController.debugToggleRain();
		}
		if (GUILayout.Button("Toggle Storm"))
		{
			GameController.Instance.park.weatherController.debugToggleStorm();
		}
		GUILayout.Label("Temperature");
		float temperature = GUILayout.HorizontalSlider(GameController.Instance.park.weatherController.Temperature, -15f, 30f);
		// The temperature is assigned only when the slider has moved, not on every draw.
		if (temperature != GameController.Instance.park.weatherController.Temperature)
		{
			GameController.Instance.park.weatherController.Temperature = temperature;
		}
		GUILayout.BeginHorizontal();
		{
			// All three buttons post this same text and differ only in notification type.
			testNotification = GUILayout.TextField(testNotification);
			if (GUILayout.Button("Notify"))
			{
				NotificationBar.Instance.addNotification(new Notification(testNotification, Notification.Type.DEFAULT));
			}
			if (GUILayout.Button("Death"))
			{
				NotificationBar.Instance.addNotification(new Notification(testNotification, Notification.Type.PERSON_DEATH));
			}
			if (GUILayout.Button("Goal"))
			{
				NotificationBar.Instance.addNotification(new Notification(testNotification, Notification.Type.GOAL));
			}
			GUILayout.EndHorizontal();
		}
		if (GUILayout.Button("Toggle Trees"))
		{
			// The flag is flipped, and every TreeEntity's GameObject is then set to match it, so
			// all trees end up in the same state even if some differed before.
			treesEnabled = !treesEnabled;
			List<SerializedMonoBehaviour> serializedObjects = this.gameController.getSerializedObjects();
			foreach (SerializedMonoBehaviour serializedMonoBehaviour in serializedObjects)
			{
				if (serializedMonoBehaviour is TreeEntity)
				{
					serializedMonoBehaviour.gameObject.SetActive(treesEnabled);
				}
			}
		}
		if (GUILayout.Button("Give everyone trash"))
		{
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				// Each guest gets its own SoftDrinkTrash instance, initialized before it is added
				// to the inventory.
				Item trash = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Item>(Prefabs.SoftDrinkTrash);
				trash.Initialize();
				guest.addToInventory(trash);
			}
		}
	}

	public override string getName()
	{
		return "Debug Tools";
	}
}
