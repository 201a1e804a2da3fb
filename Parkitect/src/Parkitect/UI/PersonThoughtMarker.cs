/*
 * Overlay icon pinned to the screen position of a thought's location, showing the icon for the
 * thought's visible emotion. setThought supplies the location and the sprite. Start moves the icon
 * under the overlay, and each LateUpdate projects the location again so it follows the camera.
 * onClick opens the thinking guest's info window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PersonThoughtMarker : MonoBehaviour
    {
        [SerializeField]
        private Image icon;

        /// <summary>
        /// Set only by setThought and not kept by Unity serialization.
        /// </summary>
        [NonSerialized]
        private Vector3 position;

        private Thought thought;

        private void Start()
        {
            base.transform.SetParent(UIWorldOverlayController.Instance.transform, false);
            this.updatePosition();
        }

        private void LateUpdate()
        {
            this.updatePosition();
        }

        private void updatePosition()
        {
            Vector3 position = Camera.main.WorldToScreenPoint(this.position);
            // Screen z is the distance from the camera; it is divided by 100 before being applied.
            position.z /= 100f;
            base.transform.position = position;
        }

        public void setThought(Thought thought)
        {
            this.thought = thought;
            this.position = thought.location;
            // The emotion value indexes the icon array directly, so each emotion needs an entry at
            // its number.
            this.icon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int)thought.visibleEmotion];
        }

        public void onClick()
        {
            // Does nothing if no thought was set or if the thought has no person.
            if (this.thought != null && this.thought.person != null)
            {
                this.thought.person.onOpenInfoWindow();
            }
        }
    }
}
