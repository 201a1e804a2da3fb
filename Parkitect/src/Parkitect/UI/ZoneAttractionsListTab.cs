/*
 * Fills a zone info tab with one list entry per attraction whose entrance lies in the zone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Shows a list of attractions in a @Zone
    /// </summary>
    public class ZoneAttractionsListTab : ObjectInfoTab<Zone>
    {
        [SerializeField] private Transform attractionListContent;

        public override void setObject(Zone zone)
        {
            base.setObject(zone);

            List<Attraction> attractionsWithEntranceInZone = zone.getAttractionsWithEntranceInZone();

            foreach (var attraction in attractionsWithEntranceInZone)
            {
                AttractionListEntry entry = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionListEntryGO);
                entry.setObject(attraction);
                // Passing false keeps the entry's local layout values rather than its world
                // position when it is reparented into the list content.
                entry.transform.SetParent(this.attractionListContent, false);
            }
        }
    }
}
