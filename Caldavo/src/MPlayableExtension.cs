using UnityEngine;

namespace Caldavo
{
	public static class MPlayableExtension
	{
        public static void AddPlayableItem(this MPlayable target, AudioClip clip)
        {
            // No duplicate check, so the same clip can be added twice.
            target.PItems.Add(new MPlayableItem(clip, 0f, 1));
        }

        public static void AddPlayableItem(this MPlayable target, MObject obj)
        {
            target.PItems.Add(new MPlayableItem(obj, 0f, 1));
        }

		/// <summary>
		/// Sets the Lead-in and Follow-up actions of a MPlayable. Pass null to unset the value.
		/// </summary>
		/// <param name="target">The MPlayable to adjust.</param>
		/// <param name="leadInAction">The leadin-item to pass.</param>
		/// <param name="followAction">The followup-item to pass.</param>
		public static void SetActions(this MPlayable target, MPlayableItem leadInAction = null, MPlayableItem followAction = null)
		{
			// A null argument clears that slot, so passing only a lead-in also clears the follow
			// action.
			if (leadInAction != null)
			{
				// AdvancedProp is created only when an action is set; clearing never creates it.
				if (target.AdvancedProp == null)
				{
					target.AdvancedProp = new MAdvancedProp();
				}
				target.AdvancedProp.LeadInAction = leadInAction;
			}
			else
			{
				//Remove assigned action.
				if (target.AdvancedProp != null)
				{
					target.AdvancedProp.LeadInAction = null;
				}
			}

			if (followAction != null)
			{
				if (target.AdvancedProp == null)
				{
					target.AdvancedProp = new MAdvancedProp();
				}
				target.AdvancedProp.FollowAction = followAction;
			}
			else
			{
				//Remove assigned action.
				if (target.AdvancedProp != null)
				{
					target.AdvancedProp.FollowAction = null;
				}
			}
		}
	}
}
