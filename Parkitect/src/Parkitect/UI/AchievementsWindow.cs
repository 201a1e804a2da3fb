using UnityEngine;

namespace Parkitect.UI
{
    // The achievements window of the options menu: an entry for each achievement the player's progress is kept for.
    public class AchievementsWindow : UIWindow
    {
        [SerializeField] private RectTransform entriesContent;
        [SerializeField] private AchievementEntry achievementEntryGO;

        protected override void Awake()
        {
            base.Awake();
            // Entries are created once, in the tracker's order. They are not refreshed while the
            // window stays open.
            foreach (AbstractAchievement achievement in AchievementsTracker.Instance.achievements)
            {
                AchievementEntry entry = Instantiate(achievementEntryGO);
                entry.transform.SetParent(entriesContent, false);
                entry.setAchievement(achievement);
            }
        }
    }
}
