/*
 * Keeps one palette button per palette color. Existing buttons are reused and only the difference
 * is created or destroyed. A click on a button is forwarded as that color's index through
 * OnPaletteColorSelected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    // The colors of a palette to pick from, for objects whose custom colors come from a fixed palette.
    public class ColorPickerPaletteWindow : UIWindow
    {
        public delegate void OnPaletteColorSelectedHandler(int paletteIndex);

        [SerializeField] private RectTransform paletteContent;

        private readonly List<UIColorPaletteButton> paletteButtons = new List<UIColorPaletteButton>();

        public event OnPaletteColorSelectedHandler OnPaletteColorSelected;

        public void setPalette(Palette palette)
        {
            // A null palette or a null color array counts as empty, which removes every button.
            Color[] colors = palette != null && palette.colors != null ? palette.colors : new Color[0];

            // Trims from the end: with 5 buttons and 3 colors, the buttons at indexes 4 and 3 are
            // destroyed.
            for (int i = paletteButtons.Count - 1; i >= colors.Length; i--)
            {
                Destroy(paletteButtons[i].gameObject);
                paletteButtons.RemoveAt(i);
            }

            for (int i = paletteButtons.Count; i < colors.Length; i++)
            {
                UIColorPaletteButton paletteButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiColorPaletteButton);
                paletteButton.transform.SetParent(paletteContent, false);
                // The click handler is subscribed only when a button is created, so reusing a
                // button never subscribes it twice.
                paletteButton.OnClicked += onPaletteButtonClicked;
                paletteButtons.Add(paletteButton);
            }

            for (int i = 0; i < colors.Length; i++)
            {
                // Every kept button is given its index and color again, because reused buttons may
                // still show an older palette.
                paletteButtons[i].set(i, colors[i]);
            }
        }

        private void onPaletteButtonClicked(int paletteIndex)
        {
            if (OnPaletteColorSelected != null)
            {
                OnPaletteColorSelected(paletteIndex);
            }
        }
    }
}
