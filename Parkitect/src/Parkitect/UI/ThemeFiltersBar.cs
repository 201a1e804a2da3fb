/*
 * Builds one toggle per theme and keeps Settings' list of filtered theme tags in step with them; a
 * toggle that is on means its theme is filtered out. Awake creates the toggles, wires value
 * changes and right-click handling, and enables each toggle only if an available deco carries its
 * tag, redoing that whenever research unlocks something. filterMethod and isFilteredOut let list
 * code drop buildables whose theme toggle is on, and OnFiltersChanged tells listeners after every
 * toggle change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	// Token: 0x020004D9 RID: 1241
	public class ThemeFiltersBar : UIBehaviour
	{
		public delegate void OnFiltersChangedHandler();

		// Token: 0x04001BD3 RID: 7123
		[SerializeField]
		private ThemeFilterToggle themeFilterToggleGO;

		// Token: 0x04001BD4 RID: 7124
		private Dictionary<string, ThemeFilterToggle> themeFilterTogglesAssoc = new Dictionary<string, ThemeFilterToggle>();

		// Token: 0x04001BD5 RID: 7125
		private List<ThemeFilterToggle> themeFilterToggles = new List<ThemeFilterToggle>();

		// Token: 0x1400004A RID: 74
		// (add) Token: 0x060024AB RID: 9387 RVA: 0x0016D12C File Offset: 0x0016B32C
		// (remove) Token: 0x060024AC RID: 9388 RVA: 0x0016D164 File Offset: 0x0016B364
		public event ThemeFiltersBar.OnFiltersChangedHandler OnFiltersChanged;

		// Token: 0x060024AD RID: 9389 RVA: 0x0016D1A4 File Offset: 0x0016B3A4
		protected override void Awake()
		{
			base.Awake();
			foreach (ThemeContainer themeContainer in ScriptableSingleton<AssetManager>.Instance.getThemes())
			{
				ThemeFilterToggle themeFilterToggle = UnityEngine.Object.Instantiate<ThemeFilterToggle>(this.themeFilterToggleGO, base.transform);
				// The starting state is set before the listener is added, so it neither runs the
				// listener nor writes back to Settings.
				themeFilterToggle.toggle.isOn = Settings.Instance.filteredThemes.Contains(themeContainer.themeTag);
				// Each listener closure captures this iteration's tag.
				string themeTag = themeContainer.themeTag;
				themeFilterToggle.toggle.onValueChanged.AddListener(delegate(bool enabled)
				{
					// Turning a toggle on adds the tag only if it is absent, so the list never
					// holds duplicates; turning it off removes the tag. OnFiltersChanged fires in
					// both cases, even when nothing changed.
					if (enabled && !Settings.Instance.filteredThemes.Contains(themeTag))
					{
						ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D(-1f);
						Settings.Instance.filteredThemes.Add(themeTag);
					}
					else if (!enabled)
					{
						ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D(-1f);
						Settings.Instance.filteredThemes.Remove(themeTag);
					}
					this.onFiltersChanged();
				});
				EventTrigger.Entry entry = new EventTrigger.Entry();
				// A right-click on an interactable toggle works like a solo switch. With themes A,
				// B and C where B is off, right-clicking A turns B and C on and A off, so only A
				// stays visible. Right-clicking A again finds all the others on, so it turns them
				// off.
				entry.callback.AddListener(delegate(BaseEventData arg)
				{
					PointerEventData pointerEventData = arg as PointerEventData;
					if (pointerEventData.button == PointerEventData.InputButton.Right && themeFilterToggle.toggle.interactable)
					{
						bool allOthersOn = true;
						foreach (ThemeFilterToggle otherToggle in this.themeFilterToggles)
						{
							if (otherToggle != themeFilterToggle && !otherToggle.toggle.isOn && otherToggle.toggle.interactable)
							{
								allOthersOn = false;
								break;
							}
						}
						foreach (ThemeFilterToggle otherToggle in this.themeFilterToggles)
						{
							if (otherToggle != themeFilterToggle && otherToggle.toggle.interactable)
							{
								otherToggle.toggle.isOn = !allOthersOn;
							}
						}
						// Every isOn change here runs that toggle's value-changed listener, so
						// Settings and OnFiltersChanged update once per toggle.
						themeFilterToggle.toggle.isOn = false;
					}
				});
				entry.eventID = EventTriggerType.PointerClick;
				themeFilterToggle.GetComponent<EventTrigger>().triggers.Add(entry);
				themeFilterToggle.setTheme(themeContainer);
				this.themeFilterTogglesAssoc.Add(themeContainer.themeTag, themeFilterToggle);
				this.themeFilterToggles.Add(themeFilterToggle);
			}
			// This runs after the loop so the tag lookup already holds every toggle.
			this.updateAvailableToggles();
			EventManager.Instance.OnResearchUnlock += this.onResearchChanged;
		}

		// Token: 0x060024AE RID: 9390 RVA: 0x0016D36C File Offset: 0x0016B56C
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Unsubscribes so the event manager no longer calls into a destroyed bar.
			EventManager.Instance.OnResearchUnlock -= this.onResearchChanged;
		}

		// Token: 0x060024AF RID: 9391 RVA: 0x0016D38A File Offset: 0x0016B58A
		private void onResearchChanged(string referenceName)
		{
			this.updateAvailableToggles();
		}

		// Token: 0x060024B0 RID: 9392 RVA: 0x0016D394 File Offset: 0x0016B594
		private void updateAvailableToggles()
		{
			HashSet<string> researchedThemeTags = new HashSet<string>();
			// A theme counts as researched when at least one available deco has its tag.
			foreach (Deco deco in ScriptableSingleton<AssetManager>.Instance.getDecoObjects())
			{
				if (!researchedThemeTags.Contains(deco.themeTag) && deco.isAvailable())
				{
					researchedThemeTags.Add(deco.themeTag);
				}
			}
			foreach (ThemeContainer themeContainer in ScriptableSingleton<AssetManager>.Instance.getThemes())
			{
				ThemeFilterToggle themeFilterToggle;
				if (this.themeFilterTogglesAssoc.TryGetValue(themeContainer.themeTag, out themeFilterToggle))
				{
					themeFilterToggle.setResearched(researchedThemeTags.Contains(themeContainer.themeTag));
				}
			}
		}

		// Token: 0x060024B1 RID: 9393 RVA: 0x0016D450 File Offset: 0x0016B650
		private void onFiltersChanged()
		{
			if (this.OnFiltersChanged != null)
			{
				this.OnFiltersChanged();
			}
		}

		// Token: 0x060024B2 RID: 9394 RVA: 0x0016D468 File Offset: 0x0016B668
		public void filterMethod(List<object> entries)
		{
			// Walking backward keeps RemoveAt from shifting entries that have not been checked
			// yet.
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				if (this.isFilteredOut(entries[i] as BuildableObject))
				{
					entries.RemoveAt(i);
				}
			}
		}

		// Token: 0x060024B3 RID: 9395 RVA: 0x0016D4A4 File Offset: 0x0016B6A4
		public bool isFilteredOut(BuildableObject buildableObject)
		{
			string themeTag = buildableObject.themeTag;
			// Objects with no theme tag are grouped under the "Generic" tag.
			if (string.IsNullOrEmpty(themeTag))
			{
				themeTag = "Generic";
			}
			ThemeFilterToggle themeFilterToggle;
			// A tag without a toggle is never filtered out.
			return this.themeFilterTogglesAssoc.TryGetValue(themeTag, out themeFilterToggle) && themeFilterToggle.toggle.isOn;
		}
	}
}
