/*
 * Shows one palette color as an opaque button and raises OnClicked with the index given by set; a
 * paletted color picker uses that index to choose which custom color it changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // A button showing one color of a palette; clicking it hands on its index.
    [RequireComponent(typeof(Button))]
    public class UIColorPaletteButton : MonoBehaviour
    {
        public delegate void OnClickedHandler(int index);

        private Image image;
        private int index;

        public event OnClickedHandler OnClicked;

        private void Awake()
        {
            image = GetComponent<Image>();
            GetComponent<Button>().onClick.AddListener(onClick);
        }

        public void set(int index, Color color)
        {
            this.index = index;
            // Alpha is forced to 1, so a translucent palette color still shows fully.
            color.a = 1f;
            image.color = color;
        }

        private void onClick()
        {
            if (OnClicked != null)
            {
                OnClicked(index);
            }
        }
    }
}
