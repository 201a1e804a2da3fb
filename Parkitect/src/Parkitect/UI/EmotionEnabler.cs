using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x0200054C RID: 1356
	internal class EmotionEnabler : MonoBehaviour
	{
		// Token: 0x04001EB9 RID: 7865
		[SerializeField]
		public Thought.Emotion emotion;

		// Token: 0x04001EBA RID: 7866
		[SerializeField]
		private CollectedThoughtsList collectedThoughtsList;

		// Token: 0x04001EBB RID: 7867
		[SerializeField]
		private Image icon;

		// Token: 0x04001EBC RID: 7868
		[SerializeField]
		private Toggle toggle;

		// Token: 0x0600282A RID: 10282 RVA: 0x00192EE9 File Offset: 0x001910E9
		public void Awake()
		{
			// Turning emotion filtering on here means the list honours the per-emotion flags that
			// this toggle shows and changes.
			this.collectedThoughtsList.setFilterByEmotions(true);
			this.updateIcon(this.collectedThoughtsList.getEmotionEnabled(this.emotion));
			// Setting isOn can raise the toggle's value-changed event, but the value written comes
			// from the list itself, so the stored state stays the same.
			this.toggle.isOn = this.collectedThoughtsList.getEmotionEnabled(this.emotion);
		}

		// Token: 0x0600282B RID: 10283 RVA: 0x00192F28 File Offset: 0x00191128
		public void enableEmotion(bool enabled)
		{
			this.collectedThoughtsList.setEmotionEnabled(this.emotion, enabled);
			this.updateIcon(enabled);
		}

		// Token: 0x0600282C RID: 10284 RVA: 0x00192F43 File Offset: 0x00191143
		private void updateIcon(bool enabled)
		{
			// A disabled emotion keeps its white tint and drops to half opacity, so alpha is 1
			// when enabled and 0.5 when disabled.
			this.icon.color = new Color(1f, 1f, 1f, enabled ? 1f : 0.5f);
		}
	}
}
