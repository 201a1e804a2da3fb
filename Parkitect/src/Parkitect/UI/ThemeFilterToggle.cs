using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004D8 RID: 1240
	public class ThemeFilterToggle : MonoBehaviour
	{
		// Token: 0x04001BD0 RID: 7120
		[SerializeField]
		private Image image;

		private UITooltip tooltip;

		// Token: 0x04001BD2 RID: 7122
		private bool researched;

		// Token: 0x1700024C RID: 588
		// (get) Token: 0x060024A5 RID: 9381 RVA: 0x0016D044 File Offset: 0x0016B244
		// (set) Token: 0x060024A6 RID: 9382 RVA: 0x0016D04C File Offset: 0x0016B24C
		public Toggle toggle { get; private set; }

		// Token: 0x1700024D RID: 589
		// (get) Token: 0x060024A7 RID: 9383 RVA: 0x0016D055 File Offset: 0x0016B255
		// (set) Token: 0x060024A8 RID: 9384 RVA: 0x0016D05D File Offset: 0x0016B25D
		public ThemeContainer theme { get; private set; }

		// Token: 0x060024A9 RID: 9385 RVA: 0x0016D066 File Offset: 0x0016B266
		private void Awake()
		{
			// Toggle and UITooltip must be on this same GameObject, or these fields stay null.
			this.toggle = base.GetComponent<Toggle>();
			this.tooltip = base.GetComponent<UITooltip>();
		}

		// Token: 0x060024AA RID: 9386 RVA: 0x0016D080 File Offset: 0x0016B280
		public void setTheme(ThemeContainer theme)
		{
			this.theme = theme;
			// setTheme must run before setResearched, because updateTooltip reads
			// theme.displayName.
			this.image.sprite = theme.sprite;
			this.updateTooltip();
		}

		// Token: 0x060024AB RID: 9387 RVA: 0x0016D0A0 File Offset: 0x0016B2A0
		private void updateTooltip()
		{
			string text = I18N.GetString(this.theme.displayName);
			// An unresearched theme gets a red "not researched" line after a blank line.
			if (!this.researched)
			{
				text = text + "\n\n<color=\"red\">" + GlobalStrings.NOT_RESEARCHED + "</color>";
			}
			this.tooltip.text = text;
		}

		// Token: 0x060024AC RID: 9388 RVA: 0x0016D0E7 File Offset: 0x0016B2E7
		public void setResearched(bool researched)
		{
			this.researched = researched;
			// An unresearched theme cannot be toggled, and its tooltip is refreshed to say why.
			this.toggle.interactable = researched;
			this.updateTooltip();
		}
	}
}
