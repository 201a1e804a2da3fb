/*
 * Works on its own copy of the colors. launch passes them in, setColors clones them, and the
 * palette button holds and edits them. Every change is cloned again before OnColorsChanged, so
 * listeners never get the window's own array. The sliders show the selected color through
 * RGBToHSV. Moving one rebuilds that color with HSVToRGB and hands a changed copy to the palette
 * button, whose OnColorChanged leads back to onPaletteColorChanged. The static openInstance holds
 * the last launched window until its frame closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // Edits the colors of a ColorPickerButton: the palette button of the window shows the colors and selects the
    // one to edit, the hue, saturation and value sliders change it; every change is handed on by OnColorsChanged.
    // Only one color picker is open at a time.
    public class ColorPickerWindow : UIWindow
    {
        public delegate void OnColorsChangedHandler(Color[] colors);

        public delegate void OnCloseHandler();

        /// <summary>
        /// Set by launch and cleared by closeOpenInstance or when this window's frame closes.
        /// </summary>
        private static ColorPickerWindow openInstance;

        public ColorPickerButton paletteButton;

        [SerializeField] private Slider hueSlider;
        [SerializeField] private Slider saturationSlider;
        [SerializeField] private Slider valueSlider;

        private Color[] colors;
        /// <summary>
        /// True only while the sliders' change is being passed to the palette button.
        /// </summary>
        private bool isApplyingSliders;

        public event OnColorsChangedHandler OnColorsChanged;

        public event OnCloseHandler onClose;

        protected override void Awake()
        {
            base.Awake();
            paletteButton.OnSelectedColorChanged += onSelectedColorChanged;
            paletteButton.OnColorChanged += onPaletteColorChanged;
            hueSlider.onValueChanged.AddListener(onSliderChanged);
            saturationSlider.onValueChanged.AddListener(onSliderChanged);
            valueSlider.onValueChanged.AddListener(onSliderChanged);
        }

        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);
            // Removed again in onWindowClosed.
            windowFrame.OnClose += onWindowClosed;
        }

        public static void closeOpenInstance()
        {
            if (openInstance != null)
            {
                openInstance.windowFrame.close();
            }

            // Cleared even when no window was open.
            openInstance = null;
        }

        public static ColorPickerWindow launch(Color[] colors, int selectedIndex)
        {
            ColorPickerWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(
                ScriptableSingleton<UIAssetManager>.Instance.colorPickerWindowGO);
            openInstance = window;
            window.setColors(colors, selectedIndex);
            return window;
        }

        private void setColors(Color[] colors, int selectedIndex)
        {
            // Cloned so that edits never change the caller's array.
            this.colors = (Color[])colors.Clone();
            paletteButton.setPalette(this.colors);
            paletteButton.selectedIndex = selectedIndex;
            // Called after selectedIndex is set, so the sliders show the selected color.
            updateSliders();
        }

        private void onSelectedColorChanged(int selectedColorIndex)
        {
            updateSliders();
        }

        // a color set by the sliders, or colors moved between the slots of the palette button
        private void onPaletteColorChanged(int colorIndex)
        {
            paletteButton.copyColorsTo(colors);
            // While the sliders drive the change, they are not read back. Otherwise a gray color
            // (saturation 0) would come back from RGBToHSV with hue 0 and make the hue slider
            // jump.
            if (!isApplyingSliders)
            {
                updateSliders();
            }

            raiseColorsChanged();
        }

        private void updateSliders()
        {
            if (colors == null || colors.Length == 0)
            {
                return;
            }

            float hue, saturation, value;
            Color.RGBToHSV(colors[paletteButton.selectedIndex], out hue, out saturation, out value);
            // Set without notification, so filling the sliders does not call onSliderChanged and
            // write the color back.
            hueSlider.SetValueWithoutNotify(hue);
            saturationSlider.SetValueWithoutNotify(saturation);
            valueSlider.SetValueWithoutNotify(value);
        }

        private void onSliderChanged(float sliderValue)
        {
            if (colors == null || colors.Length == 0)
            {
                return;
            }

            int index = paletteButton.selectedIndex;
            // All three sliders are read, so moving one of them combines it with the current
            // values of the other two.
            Color color = Color.HSVToRGB(hueSlider.value, saturationSlider.value, valueSlider.value);
            // HSVToRGB returns an alpha of 1, so the selected color's old alpha is put back.
            color.a = colors[index].a;
            // The palette button gets a copy; the window's own array changes only through
            // copyColorsTo.
            Color[] newColors = (Color[])colors.Clone();
            newColors[index] = color;

            isApplyingSliders = true;
            paletteButton.updateColors(newColors);
            isApplyingSliders = false;
        }

        private void raiseColorsChanged()
        {
            if (OnColorsChanged != null)
            {
                OnColorsChanged((Color[])colors.Clone());
            }
        }

        private void onWindowClosed(UIWindowFrame windowFrame)
        {
            // Unsubscribed here, and openInstance is cleared only if it still points at this
            // window and not at a newer one.
            windowFrame.OnClose -= onWindowClosed;
            if (openInstance == this)
            {
                openInstance = null;
            }

            if (onClose != null)
            {
                onClose();
            }
        }
    }
}
