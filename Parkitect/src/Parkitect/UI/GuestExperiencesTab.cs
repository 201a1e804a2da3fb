using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004FB RID: 1275
	public class GuestExperiencesTab : ObjectInfoTab<Guest>
	{
		// Token: 0x06002542 RID: 9538 RVA: 0x0016F058 File Offset: 0x0016D258
		public override void setObject(Guest guest)
		{
			base.setObject(guest);
			CustomColors component = guest.GetComponent<CustomColors>();
			// The path and tab icon use the third custom color (index 2). With fewer than three
			// colors, the previous color is kept.
			if (component != null && component.getColors().Length > 2)
			{
				this.color = component.getColors()[2];
			}
			if (this.tabIcon != null)
			{
				this.tabIcon.color = this.color;
			}
		}

		// Token: 0x06002543 RID: 9539 RVA: 0x0016F0C5 File Offset: 0x0016D2C5
		protected override void OnEnable()
		{
			base.OnEnable();
			// The path, tooltips and log entries are rebuilt on every enable and destroyed in
			// OnDisable through cleanedUpGameObjects.
			this.bezierPath = UnityEngine.Object.Instantiate<BezierPath>(ScriptableSingleton<UIAssetManager>.Instance.personPathDrawerGO);
			this.bezierPath.color = this.color;
			this.cleanedUpGameObjects.Add(this.bezierPath.gameObject);
			Person person = base.getObject();
			// Existing experiences are replayed first and drawn once; only later experiences come
			// through the event.
			foreach (Experience experience in person.experienceLog.getExperiences())
			{
				this.addExperience(experience);
			}
			this.bezierPath.draw();
			person.experienceLog.OnNewExperience.mainThreadEvent += this.onNewExperience;
		}

		// Token: 0x06002544 RID: 9540 RVA: 0x0016F100 File Offset: 0x0016D300
		private void onNewExperience(Experience experience)
		{
			this.addExperience(experience);
			this.bezierPath.draw();
		}

		// Token: 0x06002546 RID: 9542 RVA: 0x0016F228 File Offset: 0x0016D428
		private void addExperience(Experience experience)
		{
			this.bezierPath.addPoint(experience.position);
			PersonExperienceTooltip personExperienceTooltip = UnityEngine.Object.Instantiate<PersonExperienceTooltip>(ScriptableSingleton<UIAssetManager>.Instance.personExperienceTooltipGO);
			personExperienceTooltip.setExperience(base.getObject(), experience);
			this.cleanedUpGameObjects.Add(personExperienceTooltip.gameObject);
			PersonExperienceLogEntry personExperienceLogEntry = UnityEngine.Object.Instantiate<PersonExperienceLogEntry>(ScriptableSingleton<UIAssetManager>.Instance.personExperienceLogEntryGO);
			personExperienceLogEntry.setPersonExerienceTooltip(personExperienceTooltip);
			personExperienceLogEntry.transform.SetParent(this.contentParent, false);
			// The newest entry goes to the top of the log.
			personExperienceLogEntry.transform.SetAsFirstSibling();
			this.cleanedUpGameObjects.Add(personExperienceLogEntry.gameObject);
		}

		// Token: 0x06002547 RID: 9543 RVA: 0x0016F2C4 File Offset: 0x0016D4C4
		private void Update()
		{
			this.pathUVOffsetProgress += Time.unscaledDeltaTime;
			// The texture scrolls toward negative y at (sin + 2) / 4 units per second, which stays
			// between 0.25 and 0.75.
			this.pathUVOffset += -new Vector2(0f, Mathf.Sin(this.pathUVOffsetProgress) + 2f) * Time.unscaledDeltaTime / 4f;
			this.bezierPath.materialInstance.mainTextureOffset = this.pathUVOffset;
		}

		// Token: 0x06002548 RID: 9544 RVA: 0x0016F338 File Offset: 0x0016D538
		protected override void OnDisable()
		{
			base.OnDisable();
			base.getObject().experienceLog.OnNewExperience.mainThreadEvent -= this.onNewExperience;
			// This destroys the path, every tooltip and every log entry created since OnEnable.
			foreach (GameObject obj in this.cleanedUpGameObjects)
			{
				UnityEngine.Object.Destroy(obj);
			}
			this.cleanedUpGameObjects.Clear();
		}

		// Token: 0x04001C4B RID: 7243
		[SerializeField]
		private Image tabIcon;

		// Token: 0x04001C4C RID: 7244
		[SerializeField]
		private Transform contentParent;

		// Token: 0x04001C4D RID: 7245
		private BezierPath bezierPath;

		// Token: 0x04001C4E RID: 7246
		private Vector2 pathUVOffset;

		// Token: 0x04001C4F RID: 7247
		private float pathUVOffsetProgress;

		// Token: 0x04001C50 RID: 7248
		private Color color;

		// Token: 0x04001C51 RID: 7249
		private List<GameObject> cleanedUpGameObjects = new List<GameObject>();
	}
}
