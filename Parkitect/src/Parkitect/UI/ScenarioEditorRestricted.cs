/*
 * Hides its GameObject on Awake. When a park starts playing, it shows the object again only if the
 * game is in the scenario editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{

public class ScenarioEditorRestricted : MonoBehaviour {

	void Awake()
	{
		gameObject.SetActive (false);
		EventManager.Instance.OnStartPlayingPark += OnStartPlaying;
	}

	void OnStartPlaying()
	{
		gameObject.SetActive (GameController.Instance.isInScenarioEditor);
	}

}
}
