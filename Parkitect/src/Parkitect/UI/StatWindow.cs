/*
 * Builds the statistics window as a flat list and rebuilds it every five seconds while enabled.
 * Each category becomes a header, one row per stat key, and a spacer. categories and stats are
 * parallel arrays: categories[i] titles the keys in stats[i]. For each key, the stat definition
 * decides whether int or float values are read from the park's achievement controller, both for
 * this park and globally, and StatEntry formats the pair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class StatWindow : UIWindow
    {
        [SerializeField] private Transform entriesTransform;
        [SerializeField] private GameObject header;
        [SerializeField] private GameObject spacer;
        [SerializeField] private GameObject entry;

        /// <summary>
        /// Translated once, when the window object is created. RenderStats indexes this by the
        /// stats index, so both arrays must keep the same length and order.
        /// </summary>
        private string[] categories = new[]
        {
            I18N.GetString("Management"),
            I18N.GetString("Guests"),
            I18N.GetString("Building"),
            I18N.GetString("Shops"),
            I18N.GetString("Staff"),
        };

        /// <summary>
        /// Each key is looked up both through Stats.getStat and in the achievement controller's int
        /// or float tables.
        /// </summary>
        private string[][] stats = new[]
        {
            new []
            {
                "TOTAL_INCOME", 
                "TOTAL_EXPENSES", 
                "AVERAGE_INCOME", 
                "HIGHEST_MONEY", 
                "LOAN_TAKEN",
                "LOAN_PAID",
                "WAGES_PAID",
                "TOTAL_MAINTENANCE",
                "RIDE_REVENUE",
                "SHOP_REVENUE",
                "ADVERTISEMENTS_RAN",
                "UNLOCKED_RIDES"
            },
            new []
            {
                "TOTAL_GUESTS", 
                "AVERAGE_GUESTS",
                "HIGHEST_GUESTS",
                "GUESTS_DROWNED",
                "GUESTS_CRASHED",
                "PARKITECT_STAFF_VISITS"
            },
            new []
            {
                "BUILT_FLATRIDES",
                "BUILT_COASTERS",
                "BUILT_SHOPS",
                "BUILT_DECO"
            },
            new []
            {
                "SOLD_BALLOONS", 
                "SOLD_FOOD",
                "SOLD_DRINKS",
                "TOILET_VISITS",
                "CASH_WITHDRAWN"
            },
            new []
            {
                "TOTAL_JANITORS",
                "TOTAL_HAULERS",
                "TOTAL_MECHANICS",
                "TOTAL_SECURITY",
                "TOTAL_ENTERTAINERS",
                "PUKES_CLEANED",
                "RIDES_REPAIRED",
                "VANDALS_BANNED",
                "CRATES_DELIVERED",
                "TOILETS_CLEANED",
                "GUESTS_ENTERTAINED",
                "BINS_EMPTIED"
            }
        };

        protected override void OnEnable()
        {
            base.OnEnable();
            // Rendering once here fills the window before the first five-second wait ends.
            RenderStats();
            StartCoroutine(Rerender());
        }

        private IEnumerator Rerender()
        {
            while (true)
            {
                // Waits first, because OnEnable has just rendered.
                yield return new WaitForSeconds(5f);
                RenderStats();
            }
        }

        void RenderStats()
        {
            // Destroy is deferred to the end of the frame, so enumerating the children while
            // destroying them is allowed.
            foreach (Transform child in this.entriesTransform)
            {
                Destroy(child.gameObject);
            }
            for (var category = 0; category < stats.Length; category++)
            {
                var header = Instantiate(this.header);
                header.GetComponent<StatHeader>().setName(categories[category]);
                header.transform.SetParent(this.entriesTransform, false);

                for (var stat = 0; stat < stats[category].Length; stat++)
                {
                    var s = Stats.getStat(stats[category][stat]);

                    var entry = Instantiate(this.entry);
                    var statEntry = entry.GetComponent<StatEntry>();

                    // Only INT stats use the int readers; any other type reads float values.
                    if (s.getStatType() == Stat.StatType.INT)
                    {
                        var spent = GameController.Instance.park.achievementController.getIntStat(stats[category][stat]);
                        var globalSpend = GameController.Instance.park.achievementController.getGlobalIntStat(stats[category][stat]);
                        statEntry.setValues(s.getDisplayName(), spent, globalSpend);
                    }
                    else
                    {
                        var spent = GameController.Instance.park.achievementController.getFloatStat(stats[category][stat]);
                        var globalSpend = GameController.Instance.park.achievementController.getGlobalFloatStat(stats[category][stat]);

                        // Moving-average values are multiplied by 300 before display, so a stored
                        // 2.5 shows as 750.
                        if (s.isMovingAverage())
                        {
                            spent *= 300;
                            globalSpend *= 300;
                        }
                        // Only MONEY gets money formatting; other float stats show 2 decimals.
                        var isMoney = s.getStatType() == Stat.StatType.MONEY;
                        statEntry.setValues(s.getDisplayName(), spent, globalSpend, isMoney);
                    }

                    entry.transform.SetParent(this.entriesTransform, false);
                }
                // A spacer closes every category, including the last.
                Instantiate(this.spacer).transform.SetParent(this.entriesTransform, false);
            }
        }
    }
}
