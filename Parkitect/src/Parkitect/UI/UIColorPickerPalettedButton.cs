/*
 * setColorPalette has to run first: it fits the slot count to the color array and colors each
 * slot. The toggle opens the palette window when turned on and closes it when turned off. A window
 * the player closes turns the toggle off. A palette pick recolors the selected slot and reports it
 * through OnColorChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // The custom colors of an object whose colors come from a fixed palette: one slot per custom color. Selecting
    // the button (or a slot) opens the palette window; the palette color picked there is handed on by
    // OnColorChanged as the new palette index of the selected custom color. Deselecting it closes the window.
    [RequireComponent(typeof(Toggle))]
    public class UIColorPickerPalettedButton : MonoBehaviour
    {
        public delegate void OnToggledHandler();

        public delegate void ColorChangeHandler(int colorIndex, int newPaletteIndex);

        [SerializeField] private RectTransform slotsContent;

        private readonly List<UIColorPaletteButton> slots = new List<UIColorPaletteButton>();

        private Toggle toggle;
        private Palette palette;
        /// <summary>
        /// Palette index of each custom color; its length is the slot count, and it stays empty
        /// until setColorPalette.
        /// </summary>
        private int[] colorIndizes = new int[0];
        /// <summary>
        /// The custom color the next palette pick changes.
        /// </summary>
        private int selectedColorIndex;
        private ColorPickerPaletteWindow window;

        public event OnToggledHandler onSelected;

        public event OnToggledHandler onDeselected;

        public event ColorChangeHandler OnColorChanged;

        public ToggleGroup group
        {
            get { return toggle.group; }
            set { toggle.group = value; }
        }

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(onToggleChanged);
        }

        private void OnDisable()
        {
            // Turning the toggle off closes the window and raises onDeselected through
            // onToggleChanged; the closeWindow call after it covers a toggle that was already off.
            toggle.isOn = false;
            closeWindow();
        }

        public void resetOnColorChanged()
        {
            // Removes every OnColorChanged handler at once, so a new owner can subscribe without
            // the old one still being called.
            OnColorChanged = null;
        }

        public void setColorPalette(Palette palette, int[] colorIndizes)
        {
            this.palette = palette;
            this.colorIndizes = colorIndizes;
            // A selection of 3 with only 2 colors becomes 1; with no colors it becomes 0, which
            // onPaletteColorSelected then ignores, since there is no slot.
            selectedColorIndex = Mathf.Clamp(selectedColorIndex, 0, Mathf.Max(0, this.colorIndizes.Length - 1));

            Transform content = slotsContent != null ? slotsContent : transform;
            // Slots are reused: extra ones are destroyed from the end and missing ones are
            // created, so afterwards the slot count equals colorIndizes.Length.
            for (int i = slots.Count - 1; i >= this.colorIndizes.Length; i--)
            {
                Destroy(slots[i].gameObject);
                slots.RemoveAt(i);
            }

            for (int i = slots.Count; i < this.colorIndizes.Length; i++)
            {
                UIColorPaletteButton slot = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiColorPaletteButton);
                slot.transform.SetParent(content, false);
                // Each slot reports the index set gives it, so this one handler serves all slots.
                slot.OnClicked += selectColor;
                slots.Add(slot);
            }

            for (int i = 0; i < this.colorIndizes.Length; i++)
            {
                slots[i].set(i, getPaletteColor(this.colorIndizes[i]));
            }

            if (window != null)
            {
                window.setPalette(palette);
            }
        }

        private Color getPaletteColor(int paletteIndex)
        {
            // A missing palette or an index outside it shows black instead of throwing.
            if (palette == null || palette.colors == null || paletteIndex < 0 || paletteIndex >= palette.colors.Length)
            {
                return Color.black;
            }

            return palette.colors[paletteIndex];
        }

        // a slot chooses which custom color the palette window sets
        private void selectColor(int colorIndex)
        {
            selectedColorIndex = colorIndex;
            // Turning the toggle on opens the window; if it was on already, nothing fires and the
            // open window now sets this slot.
            toggle.isOn = true;
        }

        private void onToggleChanged(bool isOn)
        {
            if (isOn)
            {
                if (onSelected != null)
                {
                    onSelected();
                }

                openWindow();
            }
            else
            {
                closeWindow();
                if (onDeselected != null)
                {
                    onDeselected();
                }
            }
        }

        private void openWindow()
        {
            // At most one window per button.
            if (window != null)
            {
                return;
            }

            window = UIWindowsController.Instance.spawnWindowFromPrefab(
                ScriptableSingleton<UIAssetManager>.Instance.colorPickerPaletteWindowGO);
            window.setPalette(palette);
            window.OnPaletteColorSelected += onPaletteColorSelected;
            window.windowFrame.OnClose += onWindowClosed;
        }

        private void closeWindow()
        {
            if (window == null)
            {
                return;
            }

            // The field is cleared and the handlers are removed before closing, so the window's
            // OnClose doesn't reach onWindowClosed and switch the toggle off from here.
            ColorPickerPaletteWindow closingWindow = window;
            window = null;
            closingWindow.OnPaletteColorSelected -= onPaletteColorSelected;
            closingWindow.windowFrame.OnClose -= onWindowClosed;
            closingWindow.windowFrame.close();
        }

        // closed by the player: the button is deselected with it
        private void onWindowClosed(UIWindowFrame windowFrame)
        {
            window.OnPaletteColorSelected -= onPaletteColorSelected;
            window = null;
            // Turned off last: onToggleChanged then finds window null, so it only raises
            // onDeselected.
            toggle.isOn = false;
        }

        private void onPaletteColorSelected(int paletteIndex)
        {
            // With no slot for the selected index (no custom colors), the pick is ignored.
            if (selectedColorIndex >= slots.Count)
            {
                return;
            }

            // The slot shows the picked color at once, and the owner applies it through
            // OnColorChanged.
            slots[selectedColorIndex].set(selectedColorIndex, getPaletteColor(paletteIndex));
            if (OnColorChanged != null)
            {
                OnColorChanged(selectedColorIndex, paletteIndex);
            }
        }
    }
}
