/*
 * Shows a validation error message next to a given UI element, using the error message prefab from
 * UIAssetManager.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class FormValidation : MonoBehaviour
	{
		public static void showError(RectTransform rectTransform, string errorMessage, bool autoHide = true)
		{
			FormValidationMessage formValidationMessage = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.formValidationErrorMessageGO);
			formValidationMessage.setMessage(rectTransform, errorMessage, autoHide);
		}
	}
}
