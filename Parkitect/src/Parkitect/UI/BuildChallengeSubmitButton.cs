/*
 * Handles the submit button of a build challenge. It checks that the scenario allows submission,
 * then opens a blueprint save window holding the objects marked for the blueprint. Once the
 * blueprint is saved, a share window opens for it, tagged with the challenge name.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class BuildChallengeSubmitButton : MonoBehaviour
	{
		public void onSubmit()
		{
			var scenario = GameController.Instance.park.scenario as BuildChallengeScenario;

			string errorMessage = string.Empty;
			// If the scenario refuses, its error message is shown and nothing is saved.
			if ( !scenario.canSubmit( out errorMessage ) )
			{
				ErrorMessageController.showErrorMessage( errorMessage );

				return;
			}

			Attraction attraction = null;

			// Only the first Attraction among the collected objects is used, to give the save
			// window a default name. If there is none, the window keeps its own default.
			var serializedObjects = BlueprintCreationUtility.collectBlueprintedObjects( GameController.Instance.getSerializedObjects(), true );

			foreach ( var serializedObject in serializedObjects )
			{
				if ( serializedObject is Attraction )
				{
					attraction = (serializedObject as Attraction);

					break;
				}
			}

			var saveWindow = UIWindowsController.Instance.spawnWindowFromPrefab <SaveBlueprintWindow>( ScriptableSingleton < UIAssetManager >.Instance.saveBlueprintWindowGO );
			saveWindow.serializedObjects = serializedObjects;
			// onFileSaved runs only after the player actually saves from this window.
			saveWindow.OnSaved += onFileSaved;

			if ( attraction != null )
			{
				saveWindow.defaultName = attraction.getCustomizedName();
			}
		}

		private void onFileSaved( BlueprintFile blueprintFile )
		{
			var scenario = GameController.Instance.park.scenario as BuildChallengeScenario;

			var shareWindow = UIWindowsController.Instance.spawnWindowFromPrefab <ShareItemWindow>( ScriptableSingleton < UIAssetManager >.Instance.shareItemWindowGO );
			var contentItem = new ContentProviderItem( blueprintFile );
			// Tags the shared item with a fixed "Build Challenge" tag plus this challenge's name.
			contentItem.tags = new[] { "Build Challenge", scenario.buildChallengeName };

			shareWindow.setItem( contentItem );
		}
	}
}
