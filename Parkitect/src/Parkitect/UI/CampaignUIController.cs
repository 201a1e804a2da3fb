/*
 * Keeps at most one scenario marker tooltip open on the campaign map and tracks which marker is
 * selected. It exposes itself through a static instance that is set in Awake. Opening a tooltip
 * registers hideScenarioMarkerTooltip with EscapeHierarchy, and passing null removes that
 * registration. The locked flag freezes the current selection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CampaignUIController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no further checks, so the most recently awakened controller wins.
        /// </summary>
        private static CampaignUIController __instance;

        public static CampaignUIController Instance
        {
            get { return __instance; }
        }

        public RectTransform rectTransform { get; private set; }

        private ScenarioMarkerTooltip tooltip;
        public ScenarioMarker         selectedScenarioMarker { get; private set; }

        /// <summary>
        /// Not saved by Unity, so each time the object loads it starts unlocked.
        /// </summary>
        [System.NonSerialized]
        public bool locked;

        void Awake()
        {
            __instance = this;

            rectTransform = GetComponent <RectTransform>();
        }

        void OnDestroy()
        {
            // Removes the callback so EscapeHierarchy does not call into a destroyed controller.
            EscapeHierarchy.Instance.remove( hideScenarioMarkerTooltip );
        }

        public void hideScenarioMarkerTooltip()
        {
            showScenarioMarkerTooltip( null );
        }

        /// <summary>
        /// A null marker closes any tooltip and clears the selection. Asking for the marker that is
        /// already shown does nothing, so repeated clicks don't restart the tooltip's fade.
        /// </summary>
        public void showScenarioMarkerTooltip( ScenarioMarker scenarioMarker )
        {
            if ( locked )
            {
                return;
            }

            if ( tooltip != null )
            {
                if ( tooltip.scenarioMarker == scenarioMarker )
                {
                    return;
                }

                // The old tooltip fades out and destroys itself, while the new one fades in.
                tooltip.kill();
                tooltip = null;
            }

            if ( selectedScenarioMarker != null )
            {
                selectedScenarioMarker.setClickedState( false );
            }

            selectedScenarioMarker = scenarioMarker;

            if ( scenarioMarker != null )
            {
                scenarioMarker.setClickedState( true );

                tooltip = Instantiate( ScriptableSingleton < UIAssetManager >.Instance.scenarioMarkerTooltipGO );
                // Passing false as the second argument keeps the prefab's local layout under the
                // controller's RectTransform instead of its world position.
                tooltip.transform.SetParent( Instance.rectTransform, false );
                tooltip.setScenarioMarker( scenarioMarker );
                tooltip.show();

                EscapeHierarchy.Instance.push( hideScenarioMarkerTooltip );
            }
            else
            {
                EscapeHierarchy.Instance.remove( hideScenarioMarkerTooltip );
            }
        }
    }
}
