/*
 * A pillar that rebuilds when the terrain changes and stretches its own y scale to span the
 * distance down to bottom.
 */
using UnityEngine;

public class SupportPaths : SupportPillar, ITerraformListener
{
	public void onTerraformed()
	{
		rebuild();
	}

	public override void setBottom(UnityEngine.Vector3 bottom)
	{
		float height = transform.position.y - bottom.y;
		Vector3 scale = transform.localScale;
		scale.y = height;
		transform.localScale = scale;

		base.setBottom(bottom);
	}
}
