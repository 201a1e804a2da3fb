/*
 * Scenario editor window that hides the assigned uglyObjectsButton once, after the base window's
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class ScenarioEditorWindow : UIWindow {
	
	[SerializeField]
	private Transform uglyObjectsButton;
	
	protected override void Awake()
	{
		base.Awake();
		
		uglyObjectsButton.gameObject.SetActive(false);
	}
	
}
}
