/*
 * On Awake, sets four custom color properties of this object's Renderer to white through its
 * property block. It reads the current block first so its other values are kept.
 */
using UnityEngine;

public class ClearCustomColors : MonoBehaviour
{
	private void Awake()
	{
		Renderer component = GetComponent<Renderer>();
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		component.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetColor("_CustomColor1", Color.white);
		materialPropertyBlock.SetColor("_CustomColor2", Color.white);
		materialPropertyBlock.SetColor("_CustomColor3", Color.white);
		materialPropertyBlock.SetColor("_CustomColor4", Color.white);
		component.SetPropertyBlock(materialPropertyBlock);
	}
}
