/*
 * Shows a palette of colours as a row of clickable slots and tracks which one is selected.
 * setPalette sizes the colour array and calls reloadEntries, which creates, trims and wires one
 * ColorPickerButtonSlot child per colour. The indexer and updateColors change colours one at a
 * time and raise OnColorChanged. Selecting a slot goes through selectedIndex, which raises
 * OnColorSelected and may open a ColorPickerWindow. That window's changes come back through
 * updateColors, and local changes are pushed back to the window's palette, so both stay in step
 * while the window is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ColorPickerButton : MonoBehaviour
	{
		public delegate void ColorChangeHandler(int selectedColorIndex);

		public delegate void ColorPickerHandler();

		private ToggleGroup group;

		private Color[] colors;

		/// <summary>
		/// Backing field for selectedIndex; assign through the property so the events and toggle
		/// state stay consistent.
		/// </summary>
		private int __selectedIndex;

		/// <summary>
		/// Open picker window launched by this button, or null; cleared when the window closes or
		/// this component is disabled.
		/// </summary>
		private ColorPickerWindow window;

		[SerializeField]
		private ColorPickerButtonSlot colorEntryGO;

		[SerializeField]
		public bool launchColorPicker;

		private readonly List<ColorPickerButtonSlot> colorEntries = new List<ColorPickerButtonSlot>();

		public Color this[int index]
		{
			get
			{
				// Out-of-range reads return default(Color) rather than throwing; writes are not
				// range-checked.
				return (index < 0 || index >= colors.Length) ? default(Color) : colors[index];
			}
			set
			{
				if (!(colors[index] == value))
				{
					// The stored colour keeps its alpha; only the displayed swatch gets alpha 1,
					// because the copy in value is changed after it is stored.
					colors[index] = value;
					value.a = 1f;
					colorEntries[index].GetComponent<Image>().color = value;
					onColorChanged(index);
				}
			}
		}

		public int length
		{
			get
			{
				return (colors != null) ? colors.Length : 0;
			}
		}

		public int selectedIndex
		{
			get
			{
				return __selectedIndex;
			}
			set
			{
				// Clamps into 0..length-1, so for example 7 on a 4-colour palette selects index 3.
				value = Mathf.Clamp(value, 0, colors.Length - 1);
				bool changed = __selectedIndex != value;
				__selectedIndex = value;
				// Raised on every assignment, even when the index is unchanged, so clicking the
				// current slot again still reopens the picker.
				onColorSelected(value);
				Toggle toggle = colorEntries[value].GetComponent<Toggle>();
				if (toggle != null && !toggle.isOn)
				{
					// Turning the toggle on fires its listener, which re-enters this setter; by
					// then __selectedIndex already equals value, so OnSelectedColorChanged only
					// fires from the outer call.
					toggle.isOn = true;
				}
				if (changed)
				{
					onSelectedColorChanged(value);
				}
			}
		}

		public event ColorChangeHandler OnSelectedColorChanged;

		public event ColorChangeHandler OnColorChanged;

		public event ColorChangeHandler OnColorSelected;

		public event ColorPickerHandler OnColorPickerOpened;

		public event ColorPickerHandler OnColorPickerClosed;

		private void onColorPickerOpened()
		{
			if (this.OnColorPickerOpened != null)
			{
				this.OnColorPickerOpened();
			}
		}

		private void onColorPickerClosed()
		{
			if (this.OnColorPickerClosed != null)
			{
				this.OnColorPickerClosed();
			}
		}

		private void onColorSelected(int index)
		{
			if (this.OnColorSelected != null)
			{
				this.OnColorSelected(index);
			}
			if (launchColorPicker)
			{
				// Only one picker may be open at a time, so any existing window is closed before a
				// new one is launched on the live colour array.
				ColorPickerWindow.closeOpenInstance();
				window = ColorPickerWindow.launch(getColors(), selectedIndex);
				window.OnColorsChanged += delegate(Color[] newColors)
				{
					updateColors(newColors);
				};
				window.onClose += delegate
				{
					window = null;
					onColorPickerClosed();
				};
				onColorPickerOpened();
			}
		}

		private void onSelectedColorChanged(int index)
		{
			if (this.OnSelectedColorChanged != null)
			{
				this.OnSelectedColorChanged(index);
			}
		}

		public void resetOnColorChanged()
		{
			this.OnColorChanged = null;
		}

		private void onColorChanged(int index)
		{
			if (this.OnColorChanged != null)
			{
				this.OnColorChanged(index);
			}
			if (window != null)
			{
				// Keeps an open picker's palette in sync when colours change from this side, for
				// example by drag and drop between slots.
				window.paletteButton.updateColors(colors);
			}
		}

		private void Awake()
		{
			group = GetComponent<ToggleGroup>();
			// When slots were already built, keep them; otherwise remove the children the object
			// starts with so reloadEntries builds every slot itself.
			if (colorEntries.Count > 0)
			{
				return;
			}
			foreach (Transform item in base.transform)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}

		private void OnDisable()
		{
			if (window)
			{
				window.windowFrame.close();
				window = null;
			}
		}

		public void copyColorsTo(Color[] targetArray)
		{
			if (targetArray != null && targetArray.Length != 0)
			{
				Array.Copy(colors, targetArray, Mathf.Min(colors.Length, targetArray.Length));
			}
		}

		public Color[] getColors()
		{
			// Returns the internal array itself, so writes to it bypass change events and swatch
			// updates.
			return colors;
		}

		public void setPalette(Color[] value, int colorCount = -1)
		{
			// A colorCount of zero or less means "as many as value holds".
			if (colorCount <= 0)
			{
				colorCount = value.Length;
			}
			// The array is only reallocated, and filled with black, when the size changes. With an
			// unchanged size, entries beyond value.Length keep their old colours. For example, 5
			// slots with a 2-colour value: a new array gives 2 copied colours and 3 black; the
			// same size gives 2 copied colours and 3 old ones.
			if (colors == null || colorCount != colors.Length)
			{
				colors = new Color[colorCount];
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = Color.black;
				}
			}
			int copyCount = Mathf.Min(value.Length, colorCount);
			for (int j = 0; j < copyCount; j++)
			{
				colors[j] = value[j];
			}
			reloadEntries();
		}

		/// <summary>
		/// Never resizes; only the first min(colors.Length, value.Length) entries are compared and
		/// replaced.
		/// </summary>
		public void updateColors(Color[] value)
		{
			int count = Mathf.Min(colors.Length, value.Length);
			bool[] changed = new bool[count];
			for (int i = 0; i < count; i++)
			{
				changed[i] = (colors[i] != value[i]);
				colors[i] = value[i];
			}
			// The second pass runs only after every colour is stored, so each OnColorChanged
			// handler sees the full new palette.
			for (int j = 0; j < count; j++)
			{
				if (changed[j])
				{
					applyColorToEntry(j);
					onColorChanged(j);
				}
			}
		}

		private void reloadEntries()
		{
			if (colors == null)
			{
				foreach (ColorPickerButtonSlot colorEntry in colorEntries)
				{
					UnityEngine.Object.Destroy(colorEntry.gameObject);
				}
				colorEntries.Clear();
				return;
			}
			// Removes surplus slots from the end so the remaining slots keep their indices.
			for (int k = colorEntries.Count - 1; k >= colors.Length; k--)
			{
				UnityEngine.Object.Destroy(colorEntries[k].gameObject);
				colorEntries.RemoveAt(k);
			}
			for (int i = colorEntries.Count; i < colors.Length; i++)
			{
				// Copied into a local so each listener captures its own slot index rather than the
				// shared loop variable.
				int index = i;
				ColorPickerButtonSlot colorPickerButtonSlot = UnityEngine.Object.Instantiate(colorEntryGO);
				colorPickerButtonSlot.index = i;
				colorPickerButtonSlot.GetComponent<RectTransform>().SetParent(base.transform, false);
				Toggle toggle = (group == null) ? null : colorPickerButtonSlot.GetComponent<Toggle>();
				// With a ToggleGroup and a Toggle, selection follows the toggle turning on;
				// otherwise the slot needs a Button, whose click selects it.
				if (group != null && toggle != null)
				{
					toggle.group = group;
					toggle.onValueChanged.AddListener(delegate(bool selected)
					{
						if (selected)
						{
							selectedIndex = index;
						}
					});
				}
				else
				{
					Button button = colorPickerButtonSlot.GetComponent<Button>();
					button.onClick.AddListener(delegate
					{
						selectedIndex = index;
					});
				}
				colorEntries.Add(colorPickerButtonSlot);
			}
			for (int j = 0; j < colors.Length; j++)
			{
				applyColorToEntry(j);
			}
		}

		private void applyColorToEntry(int index)
		{
			Image image = colorEntries[index].GetComponent<Image>();
			Color color = colors[index];
			// Swatches are always drawn fully opaque, whatever alpha the stored colour has.
			color.a = 1f;
			image.color = color;
		}
	}
}
