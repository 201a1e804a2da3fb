/*
 * Draws the mod list and the opened mod's settings with immediate-mode GUI, positioned over two
 * RectTransforms of the regular layout. Each OnGUI pass scales the GUI matrix by screen DPI and
 * lists every mod with an active toggle, plus a Settings button for mods implementing
 * IModSettings. Clicking that button changes openedModSettings, and the same pass calls
 * onSettingsClosed on the previous mod and onSettingsOpened on the new one before drawing its
 * onDrawSettingsUI. OnDisable closes whatever is open, and errors from mod callbacks are logged
 * instead of propagating. The disable-all toggle writes Settings.Instance and tells ModManager to
 * disable or enable mods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ModsSettingsTab : MonoBehaviour
	{
		[SerializeField] private RectTransform openedSettingsPanel;
		[SerializeField] private RectTransform settingsPanelContent;
		[SerializeField] private Toggle disableAllMods;

		private RectTransform rectTransform;

		//GUI
		private Vector2 modListScrollPosition;
		private Vector2 modSettingsScrollPosition;
		private IMod openedMod;
		private IModSettings openedModSettings;
		private Texture2D rectTexture;
		private GUIStyle rectStyle;

		private void Awake()
		{
			this.rectTransform = GetComponent<RectTransform>();

			// A 1x1 white texture used as rectStyle's background, so renderLine can tint it
			// through GUI.color to draw solid lines.
			this.rectTexture = new Texture2D( 1, 1 );
			this.rectTexture.SetPixel( 0, 0, Color.white );
			this.rectTexture.Apply();

			this.rectStyle = new GUIStyle();
			this.rectStyle.normal.background = this.rectTexture;
		}

		private void OnEnable()
		{
			this.openedSettingsPanel.gameObject.SetActive(false);
			this.disableAllMods.isOn = Settings.Instance.disableAllMods;
		}

		private void OnGUI()
		{
			GUI.skin = ScriptableSingleton<UIAssetManager>.Instance.guiSkin;
			var dpi = Screen.dpi;
			// Screen.dpi reports 0 when it is unknown, so 72 is assumed, making dpi / 72 equal 1
			// before DPIHelper.scaleDPI.
			if (Mathf.Approximately(dpi, 0))
				dpi = 72;
			var identityScale = DPIHelper.scaleDPI(dpi / 72);
			GUI.matrix = Matrix4x4.TRS(new Vector3(0,0,0),Quaternion.identity,new Vector3(identityScale,identityScale,1));

			// Remembered so that a Settings button clicked while drawing the list can be detected
			// afterwards in this pass.
			var openedModSettingsBefore = openedModSettings;

			var mods = ModManager.Instance.getModEntries();

			var corners = new Vector3[4];
			this.rectTransform.GetWorldCorners(corners);
			// corners[1] is the top-left corner from GetWorldCorners, treated as screen pixels.
			// Screen y grows upward while GUI y grows downward, so y is flipped against
			// Screen.height. Position and size are then divided by the GUI scale so the area lands
			// on the RectTransform once the matrix scales it.
			var location = corners[1];

			location.y = Screen.height - location.y;
			GUILayout.BeginArea(new Rect(location/identityScale, (corners[2] - corners[0])/identityScale));

			this.modListScrollPosition = GUILayout.BeginScrollView(this.modListScrollPosition);
			GUILayout.BeginVertical();

			for (int i = 0; i < mods.Count; i++)
			{
				var mod = mods[i].mod;

				GUILayout.BeginHorizontal();
				bool active = mods[i].isActive();
				bool newActive = GUILayout.Toggle(active, GUIContent.none, GUILayout.ExpandWidth(false));

				GUILayout.Label(mod.Name);

				if (mod is IModSettings)
				{
					if (GUILayout.Button(I18N.GetString("Settings"), GUILayout.ExpandWidth(false)))
					{
						this.openedMod = mod;
						this.openedModSettings = mod as IModSettings;
					}
				}
				GUILayout.EndHorizontal();

				GUILayout.Space(4);
				GUILayout.Label(mod.Description);
				renderLine(1, Color.white);

				// The toggle result is applied after the row is drawn, and only when it differs
				// from the mod's current state.
				if (newActive != active)
				{
					mods[i].setActive(newActive);
				}
			}

			if (mods.Count == 0)
			{
				GUILayout.Label(I18N.GetString("No mods installed."));
			}

			GUILayout.EndVertical();

			GUILayout.EndScrollView();

			GUILayout.EndArea();


			corners = new Vector3[4];
			this.settingsPanelContent.GetWorldCorners(corners);
			location = corners[1];

			location.y = Screen.height - location.y;
			GUILayout.BeginArea(new Rect(location / identityScale, (corners[2] - corners[0]) / identityScale));

			// When the opened mod changes, the scroll resets and the close call runs before the
			// open call, each in its own try so a failing mod does not block the other call.
			if (this.openedModSettings != openedModSettingsBefore)
			{
				this.modSettingsScrollPosition = Vector2.zero;

				if (openedModSettingsBefore != null)
				{
					try
					{
						openedModSettingsBefore.onSettingsClosed();
					}
					catch (Exception e)
					{
						Debug.LogError("Couldn't close mod settings - " + e);
					}
				}

				if (this.openedModSettings != null)
				{
					try
					{
						this.openedModSettings.onSettingsOpened();
					}
					catch (Exception e)
					{
						Debug.LogError("Couldn't open settings for mod " + this.openedMod.Name + " - " + e);
					}
				}
			}

			// The panel behind the settings area is shown only while a mod's settings are open.
			this.openedSettingsPanel.gameObject.SetActive(this.openedModSettings != null);
			if (this.openedModSettings != null)
			{
				this.modSettingsScrollPosition = GUILayout.BeginScrollView(this.modSettingsScrollPosition);
				GUILayout.BeginVertical();

				try
				{
					this.openedModSettings.onDrawSettingsUI();
				}
				catch (Exception e)
				{
					Debug.LogError("Couldn't render settings for mod " + this.openedMod.Name + " - " + e);
				}
				GUILayout.EndVertical();
				GUILayout.EndScrollView();
			}
			GUILayout.EndArea();
		}

		private void OnDisable()
		{
			if (this.openedModSettings != null)
			{
				try
				{
					this.openedModSettings.onSettingsClosed();
				}
				catch (Exception e)
				{
					Debug.LogError("Couldn't close mod settings - " + e);
				}
			}
			// Cleared so the first OnGUI after re-enabling starts with no open mod and does not
			// call onSettingsClosed again.
			this.openedModSettings = null;
			this.openedMod = null;
		}

		private void renderLine( float height, Color color )
		{
			var backColor = GUI.color;
			GUI.color = color;
			GUILayout.Box( GUIContent.none, this.rectStyle, GUILayout.Height( height ) );
			GUI.color = backColor;
		}

		public void onDisableAllModsChanged(bool enabled)
		{
			// Returns early when the value matches the stored one, so assigning the stored value
			// to the toggle, as OnEnable does, does not call ModManager.
			if (Settings.Instance.disableAllMods == enabled)
				return;

			Settings.Instance.disableAllMods = enabled;

			if (enabled)
			{
				ModManager.Instance.triggerDisable();
			}
			else
			{
				ModManager.Instance.triggerEnable();
			}
		}
	}
}
