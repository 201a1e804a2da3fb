using UnityEngine;

/// <summary>
/// Use this attribute to only show a field in the inspector if a layerMask variable from your script shares a layer with the given layerMaskValue
/// </summary>
public class OnlyVisibleIfLayerMaskAttribute : ConditionalHideAttribute
{
	public OnlyVisibleIfLayerMaskAttribute(string conditionalSourceField, int layerMaskValue) : base(conditionalSourceField, layerMaskValue)
	{

	}

	/// <summary>
	/// value must be a boxed LayerMask, or the cast throws.
	/// </summary>
	public override bool isVisible(object value)
	{
		// Shown if any layer bit is shared: 5 & 4 shows, 5 & 2 hides.
		return !((((int)(LayerMask)value) & (int)this.value) == 0);
	}
}
