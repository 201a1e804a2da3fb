/*
 * Extends a builder item entry for deco objects with a theme icon and a set of customization
 * controls. setObject shows the theme icon and hides the four possible controls. It then walks the
 * prefab's customization components, revealing or lazily creating a palette color picker, a free
 * color picker, a size changer or a particle velocity changer for each kind it finds. Each
 * control's change handlers are rebound to the new prefab. The controls stay children of this
 * entry and are reused when it shows another object. Color picker open and close events are pushed
 * to the enclosing BuilderTab, and size changes made on the component flow back through
 * onCustomSizeChanged until unbind detaches it.
 */
using System.Text;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class DecoBuilderEntry : UIItemEntry 
	{
		public Transform customizationControlsPanel;
        public Image themeIcon;

        /// <summary>
        /// These four controls start null and are created on first need, then only shown or hidden
        /// for later objects.
        /// </summary>
        private UIColorPickerPalettedButton colorPickerPalettedButton;
        private ColorPickerButton colorPickerButton;
        private UISizeChangerButton sizeChangerButton;
        private UISizeChangerButton particleVelocityChangerButton;

        private BuilderTab __builderTab;

        /// <summary>
        /// Found once through the parent hierarchy and cached. It can be null when the entry has no
        /// BuilderTab above it, which is why the close handlers check for null before popping.
        /// </summary>
        private BuilderTab builderTab
        {
	        get
	        {
		        if (__builderTab == null)
		        {
			        __builderTab = GetComponentInParent<BuilderTab>();
		        }

		        return __builderTab;
	        }
        }

		public override void setObject(SerializedMonoBehaviour itemPrefab) {
			base.setObject (itemPrefab);

			BuildableObject buildableObject = itemPrefab as BuildableObject;
			string themeTag = buildableObject.themeTag;
            // An object without a theme tag uses the Generic theme; if no theme is found under the
            // tag, the icon is hidden.
            if (string.IsNullOrEmpty(themeTag))
            {
                themeTag = "Generic";
            }

            ThemeContainer theme = AssetManager.Instance.getTheme(themeTag);
            if (theme != null)
            {
                themeIcon.sprite = theme.sprite;
                themeIcon.gameObject.SetActive(true);
            }
            else
            {
                themeIcon.gameObject.SetActive(false);
            }

            // just to be safe about cleanings
            if (colorPickerPalettedButton != null)
            {
                // Every control starts hidden, so one left over from the previous object stays off
                // unless this object has the matching customization.
                colorPickerPalettedButton.gameObject.SetActive(false);
            }
            if (colorPickerButton != null)
            {
                colorPickerButton.gameObject.SetActive(false);
            }
            if (sizeChangerButton != null)
            {
                sizeChangerButton.gameObject.SetActive(false);
            }
            if (particleVelocityChangerButton != null)
            {
                particleVelocityChangerButton.gameObject.SetActive(false);
            }

            // The checks for each component run in a fixed order: paletted colors with at least
            // one index, then plain colors with at least one color, then size, then particle
            // settings. Each component therefore gets at most one control.
            IObjectCustomization[] customizations = itemPrefab.GetComponents<IObjectCustomization>();
			foreach (IObjectCustomization customization in customizations) 
			{
				CustomColorsPaletted customColorsp = customization as CustomColorsPaletted;
				if (customColorsp != null && customColorsp.customColorIndizes.Length > 0)
				{
                    if (colorPickerPalettedButton == null)
                    {
                        colorPickerPalettedButton = Instantiate(UIAssetManager.Instance.uiColorPickerPalettedButton);
                        colorPickerPalettedButton.transform.SetParent(customizationControlsPanel, false);
                        // Placed first among the customization controls, so the palette picker
                        // leads the panel.
                        colorPickerPalettedButton.transform.SetAsFirstSibling();

                        // Sharing the entry's ToggleGroup ties this picker to the size controls,
                        // so selecting one deselects the others.
                        colorPickerPalettedButton.group = GetComponent<ToggleGroup>();

                        colorPickerPalettedButton.onSelected += delegate
                        {
                            // Submitting the entry's own button runs its click action, so opening
                            // the picker also selects this item.
                            button.OnSubmit(new BaseEventData(EventSystem.current));

                            // Each push here is matched by a pop in the deselect handler below.
                            builderTab.pushColorPickerOpened();
                        };
                        colorPickerPalettedButton.onDeselected += delegate
                        {
	                        if (builderTab != null)
	                        {
		                        builderTab.popColorPickerOpened();
	                        }
                        };
                    }
                    else
                    {
                        colorPickerPalettedButton.gameObject.SetActive(true);
                    }

					// Old listeners are cleared first so that edits stop writing into the indices
					// of the previously shown prefab.
					colorPickerPalettedButton.resetOnColorChanged();
					colorPickerPalettedButton.OnColorChanged += delegate (int colorIndex, int newPaletteIndex) {
						// The prefab's index array is written directly. For example, choosing
						// palette entry 3 for slot 1 sets customColorIndizes[1] to 3, and the
						// preview is then re-rendered.
						customColorsp.customColorIndizes[colorIndex] = newPaletteIndex;
						renderItemEntry(false);
					};
					colorPickerPalettedButton.setColorPalette (customColorsp.colorPalette, customColorsp.customColorIndizes);
				}
				else
				{
					CustomColors customColors = customization as CustomColors;
					if (customColors != null && customColors.getColors ().Length > 0)
					{
                        if (colorPickerButton == null)
                        {
                            colorPickerButton = Instantiate<ColorPickerButton>(UIAssetManager.Instance.colorPickerButton);
                            colorPickerButton.transform.SetParent(customizationControlsPanel, false);
                            colorPickerButton.OnColorSelected += delegate
                            {
                                button.OnSubmit(new BaseEventData(EventSystem.current));
                            };
                            // Each open is pushed to the tab, and each close pops it if the tab is
                            // still found.
                            colorPickerButton.OnColorPickerOpened += delegate
                            {
                                builderTab.pushColorPickerOpened();
                            };
                            colorPickerButton.OnColorPickerClosed += delegate
                            {
                                if (builderTab != null)
                                {
                                    builderTab.popColorPickerOpened();
                                }
                            };
                        }
                        else
                        {
                            colorPickerButton.gameObject.SetActive(true);
                        }
                        
                        // As with the palette picker, old handlers are dropped before the handler
                        // for the new prefab is added.
                        colorPickerButton.resetOnColorChanged(); 
                        colorPickerButton.OnColorChanged += delegate(int index)
                        {
                            // Unlike the palette case, the colors are passed through the tab
                            // rather than written onto the component here.
                            builderTab.updateCustomColors(itemPrefab, colorPickerButton.getColors());
                            renderItemEntry(false);
                        };
						colorPickerButton.setPalette (customColors.getColors (), -1);
					}
					else
					{
						CustomSize customSize = customization as CustomSize;
						if (customSize != null) 
						{
                            if (sizeChangerButton == null)
                            {
                                sizeChangerButton = Instantiate<UISizeChangerButton>(UIAssetManager.Instance.uiSizeChangerButton);
                                sizeChangerButton.transform.SetParent(customizationControlsPanel, false);

                                sizeChangerButton.GetComponent<Toggle>().group = GetComponent<ToggleGroup>();
                            }
                            else
                            {
                                sizeChangerButton.gameObject.SetActive(true);
                            }

							sizeChangerButton.resetOnSizeChanged();
							// The bounds come from the component, so the changer is limited to its
							// minSize to maxSize range.
							sizeChangerButton.setCustomSize (customSize.getValue (), customSize.minSize, customSize.maxSize);
							sizeChangerButton.OnSizeChanged += delegate (float newSize) {
								// The new size goes through the tab, and the shown price is
								// refreshed afterwards.
								builderTab.updateObjectSize (itemPrefab, newSize);
								updatePrice ();
							};
						    // Lets size changes made on the component itself move the changer;
						    // unbind removes this subscription.
						    customSize.OnSizeChanged += onCustomSizeChanged;
						}
						else 
						{
							CustomParticleSystemSettings customParticleVelocity = customization as CustomParticleSystemSettings;
							if (customParticleVelocity != null) {
                                if (particleVelocityChangerButton == null)
                                {
                                    // The velocity multiplier reuses the size changer prefab,
                                    // bounded by multiplierMin and multiplierMax.
                                    particleVelocityChangerButton = Instantiate<UISizeChangerButton>(UIAssetManager.Instance.uiSizeChangerButton);
                                    particleVelocityChangerButton.transform.SetParent(customizationControlsPanel, false);

                                    particleVelocityChangerButton.GetComponent<Toggle>().group = GetComponent<ToggleGroup>();
                                }
                                else
                                {
                                    particleVelocityChangerButton.gameObject.SetActive(true);
                                }

								particleVelocityChangerButton.resetOnSizeChanged ();
                                particleVelocityChangerButton.setCustomSize(customParticleVelocity.getValue(), customParticleVelocity.multiplierMin, customParticleVelocity.multiplierMax);
                                particleVelocityChangerButton.OnSizeChanged += delegate (float newSize) {
									// Unlike size, the velocity multiplier is written straight
									// onto the component, and the entry is then submitted.
									customParticleVelocity.setValue (newSize);
									button.OnSubmit (new BaseEventData (EventSystem.current));
								};
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Detaches the component subscription made in setObject, so a released entry stops
		/// reacting to that prefab's size changes.
		/// </summary>
		protected override void unbind()
		{
			CustomSize customSize = getObject().GetComponent<CustomSize>();
			if (customSize != null)
			{
				customSize.OnSizeChanged -= onCustomSizeChanged;
			}
		}

		/// <summary>
		/// Only the current value is pushed to the changer; the bounds set in setObject stay as
		/// they were.
		/// </summary>
		private void onCustomSizeChanged()
		{
			CustomSize customSize = getObject().GetComponent<CustomSize>();
			if (sizeChangerButton != null && customSize != null)
			{
				sizeChangerButton.setCustomSize(customSize.getValue());
			}
		}

		/// <summary>
		/// The price is refreshed each time the entry becomes active, for example when its tab is
		/// shown again.
		/// </summary>
		void OnEnable()
		{
			// sync the price
			updatePrice();
		}

		/// <summary>
		/// Deco previews pass 1 as the size threshold for the base class's below-size downscaling.
		/// </summary>
		protected override float getDownscaleObjectRenderBelowSize ()
		{
			return 1f;
		}

        /// <summary>
        /// The tooltip is the item's description, followed by a line naming its mod when the asset
        /// manager links the item to one.
        /// </summary>
        protected override string getTooltip(SerializedMonoBehaviour item)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(item.getDescription());

            ModManager.ModEntry modForSMB = AssetManager.Instance.getModForSerializedMonoBehaviour(item);
            if (modForSMB != null)
            {
                builder.Append(string.Format("\nMod: {0}", modForSMB.getName()));
            }

            return builder.ToString();
        }
	}
}
