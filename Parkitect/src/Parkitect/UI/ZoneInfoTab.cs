using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// UI element to provide information about a @Zone
    /// </summary>
    public class ZoneInfoTab : ObjectInfoTab<Zone>
    {
        [SerializeField] private ColorPickerButton colorPickerButton;

        [SerializeField] private TextMeshProUGUI zoneInfoText;

        public override void setObject(Zone zone)
        {
            base.setObject(zone);

            // The palette holds a single color, the zone's current one. Any change copies slot 0
            // back onto the zone.
            this.colorPickerButton.setPalette(new[] {zone.Color}, -1);
            this.colorPickerButton.OnColorChanged += (index) => { getObject().Color = colorPickerButton[0]; };

            // Stops the refresh loop started for a previous zone before starting one for this
            // zone.
            this.StopAllCoroutines();
            this.StartCoroutine(updateZoneInfoUI());
        }

        /// <summary>
        /// Coroutine for updating the zone info text for this control.
        /// </summary>
        /// <returns>IEnumerator for a coroutine.</returns>
        private IEnumerator updateZoneInfoUI()
        {
            while (true)
            {
                int tiles = getObject().getLandPatches().Count;
                // Each land patch is counted as 3 m by 3 m, so 4 patches give 36 square meters.
                float sqMeters = tiles * Mathf.Pow(3f, 2);
                string infoText = I18N.GetString("Area: {0}", TextUtility.formatArea(sqMeters));

                this.zoneInfoText.text = infoText;

                // Refreshes every 5 real seconds, independent of game speed or pause.
                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(5.0f));
            }
        }

        /// <summary>
        /// Focuses the main game camera on the zone.
        /// </summary>
        public void focusCamera()
        {
            GameController.Instance.cameraController.panTo(getObject().getCenterPoint(), false);
        }

        /// <summary>
        /// Asks the user if they really want to remove the zone.  Removes it if they confirm.
        /// </summary>
        /// <param name="buttonRectTransform">RectTransform of the button which triggered this (used for popup placement)</param>
        public void remove(RectTransform buttonRectTransform)
        {
            ConfirmationBubble.launch(buttonRectTransform, () =>
            {
                getObject()
                     .remove();
            });
        }
    }
}
