using System;
using UnityEngine;

namespace Parkitect.UI
{
	// Token: 0x020004FD RID: 1277
	public class GuestInfoWindow : PersonInfoWindow<Guest>
	{
		// Token: 0x0600255A RID: 9562 RVA: 0x0016F644 File Offset: 0x0016D844
		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			// While the game is quitting, the handler is left attached and getObject is not used.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			base.getObject().OnNewThought.mainThreadEvent -= this.onNewThought;
		}

		// Token: 0x0600255B RID: 9563 RVA: 0x0016F674 File Offset: 0x0016D874
		private void onNewThought(Person person, Thought thought)
		{
			// The floating icon appears one unit above the guest, only when the guest is visible.
			// Its sprite is picked by the numeric value of visibleEmotion.
			if (person.isVisible)
			{
				EmotiFloat emotiFloat = UnityEngine.Object.Instantiate<EmotiFloat>(ScriptableSingleton<UIAssetManager>.Instance.emotiFloatGO);
				emotiFloat.position = base.getObject().cachedTransform.position + Vector3.up;
				emotiFloat.icon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int)thought.visibleEmotion];
			}
		}

		// Token: 0x0600255C RID: 9564 RVA: 0x0016F6D0 File Offset: 0x0016D8D0
		protected override void onSetupWindow()
		{
			base.onSetupWindow();
			// This is paired with the removal in onWindowClose.
			base.getObject().OnNewThought.mainThreadEvent += this.onNewThought;
		}
	}
}
