/*
 * Switches a Toggle's image between two sprites to match its isOn state; the Toggle must be on the
 * same GameObject, since Awake looks it up there.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SmoothenToggle : MonoBehaviour
    {
        public Sprite disabledSprite;
        public Sprite enabledSprite;

        private Toggle toggle;
        
        void Awake ()
        {
            toggle = GetComponent<Toggle>();
        }

        public void updateToggleSprite()
        {
            if (toggle.isOn)
                toggle.image.sprite = enabledSprite;
            else
                toggle.image.sprite = disabledSprite;
        }
    }
}
