/*
 * Shows the uncategorized-attractions tab only when the asset manager holds at least one
 * uncategorized attraction. The check runs once, in Awake.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public class AttractionBuilderWindow : MonoBehaviour
    {
        [UnityEngine.SerializeField] private GameObject uncategorizedAttractionsTab;

        private void Awake()
        {
            if (ScriptableSingleton<AssetManager>.Instance.getUncategorizedAttractions().Count > 0)
            {
                uncategorizedAttractionsTab.gameObject.SetActive(true);
            }
            else
            {
                uncategorizedAttractionsTab.gameObject.SetActive(false);
            }
        }
    }
}
