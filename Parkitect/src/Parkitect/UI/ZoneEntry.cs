/*
 * List row for one zone. setZone stores the zone, shows its name and colour, and subscribes to its
 * change events so the row stays current; OnDestroy removes those handlers. Clicking pans the
 * camera to the zone's centre and opens a zone info window titled with the zone's name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ZoneEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private Image zoneColorImage;
		[SerializeField] private TextMeshProUGUI zoneNameText;

		private Zone zone;

		public void setZone(Zone zone)
		{
			this.zone = zone;

			this.updateNameUI();
			this.updateColorUI();

			// Each call adds handlers to the zone passed in, while OnDestroy removes them only
			// from the last zone stored.
			zone.OnNameChanged += this.updateNameUI;
			zone.OnColorChanged += this.updateColorUI;
		}

		private void OnDestroy()
		{
			zone.OnNameChanged -= this.updateNameUI;
			zone.OnColorChanged -= this.updateColorUI;
		}

		private void updateNameUI()
		{
			zoneNameText.text = zone.Name;
		}

		private void updateColorUI()
		{
			zoneColorImage.color = zone.Color;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			GameController.Instance.cameraController.panTo(zone.getCenterPoint(), false);

			ZoneInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<ZoneInfoWindow>(
				ScriptableSingleton<UIAssetManager>.Instance.zoneInfoWindowGO, zone);
			window.setZone(zone);

			UIWindowSettings windowSettings = window.GetComponentInParent<UIWindowSettings>();
			// The title is set only when the window or one of its parents has UIWindowSettings.
			if (windowSettings != null)
			{
				windowSettings.title = zone.Name;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
