/*
 * Shows a guest's details in an info tab. setObject copies the guest's experience-notification and
 * banned flags into two toggles, and the two change callbacks write the toggles' values back to
 * the guest. Update rebuilds the whole statistics text every frame from the guest's current
 * values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004FC RID: 1276
	public class GuestInfoTab : PersonInfoTab<Guest>
	{
		// Token: 0x06002553 RID: 9555 RVA: 0x0016F430 File Offset: 0x0016D630
		public override void setObject(Guest guest)
		{
			base.setObject(guest);
			// These toggles start from the guest's current flags each time a guest is set, so
			// switching guests never carries over the previous guest's toggle state.
			this.triggerExperienceNotificationsToggle.isOn = guest.triggerExperienceNotifications;
			this.isBannedToggle.isOn = guest.isBanned;
		}

		// Token: 0x06002554 RID: 9556 RVA: 0x0016F45B File Offset: 0x0016D65B
		public void onChangeTriggerExperienceNotifications(bool enabled)
		{
			base.getObject().triggerExperienceNotifications = enabled;
		}

		// Token: 0x06002555 RID: 9557 RVA: 0x0016F469 File Offset: 0x0016D669
		public void onChangeIsBanned(bool enabled)
		{
			base.getObject().setIsBanned(enabled, false);
		}

		// Token: 0x06002556 RID: 9558 RVA: 0x0016F478 File Offset: 0x0016D678
		protected override void Update()
		{
			// The text is rebuilt every frame rather than on change events, so values such as time
			// in park and money spent stay current without any subscriptions.
			base.Update();
			string infoString = I18N.GetString("Guest #{0}", new object[]
			{
				TextUtility.formatNumber(base.getObject().guestNumber)
			});
			infoString = infoString + "\n" + I18N.GetString("Time in park: {0}", new object[]
			{
				TextUtility.formatTime(base.getObject().getTimeSpentInPark())
			});
			infoString = infoString + "\n" + I18N.GetString("Money spent: {0}", new object[]
			{
				TextUtility.formatMoney(base.getObject().moneySpent)
			});
			infoString = infoString + "\n" + I18N.GetString("Attractions visited: {0}", new object[]
			{
				TextUtility.formatNumber(base.getObject().getAttractionsVisitedCount())
			});
			// The favorite-attraction line appears only when the guest has one. Its visit count is
			// the first out value of getPreviousVisitsInfo; the last visit time is fetched but not
			// shown.
			if (base.getObject().favoriteAttraction != null)
			{
				int previousVisitsCount;
				int lastVisitTime;
				base.getObject().getPreviousVisitsInfo(base.getObject().favoriteAttraction, out previousVisitsCount, out lastVisitTime);
				infoString = infoString + "\n" + I18N.GetString("Favorite attraction: {0} (Visits: {1})", new object[]
				{
					base.getObject().favoriteAttraction.getCustomizedColorizedName(),
					previousVisitsCount
				});
			}
			infoString = infoString + "\n" + I18N.GetString("Products bought: {0}", new object[]
			{
				TextUtility.formatNumber(base.getObject().getProductsBoughtCount())
			});
			// All lines are joined with newlines into one string, so the text field is assigned
			// once per frame.
			this.infoText.text = infoString;
		}

		// Token: 0x04001C52 RID: 7250
		[SerializeField]
		private TextMeshProUGUI infoText;

		// Token: 0x04001C53 RID: 7251
		[SerializeField]
		private Toggle triggerExperienceNotificationsToggle;

		// Token: 0x04001C54 RID: 7252
		[SerializeField]
		private Toggle isBannedToggle;
	}
}
