/*
 * Shows the required token count at a world position as "owned/required". For example, 3 owned and
 * 5 required gives "3/5".
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class TokenRequirementTooltip : WorldTooltip
	{
		public void setRequiredTokenCount( int tokenCount, Vector3 worldPosition )
		{
			setData( worldPosition, CampaignProgress.Instance.getTokenCount() + "/" + tokenCount );
		}
	}
}
