/*
 * Adds lines to a stat visualization's legend: each addEntry call creates a new LegendEntry under
 * entriesContent, or under this object when entriesContent is unset.
 */
using UnityEngine;

namespace Parkitect.UI
{
    // The legend of a stat visualization: what its colors mean.
    public class Legend : MonoBehaviour
    {
        [SerializeField] private RectTransform entriesContent;

        public void addEntry(Color color, string description)
        {
            LegendEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.legendEntryGO);
            entry.transform.SetParent(entriesContent != null ? entriesContent : transform, false);
            entry.set(color, description);
        }
    }
}
