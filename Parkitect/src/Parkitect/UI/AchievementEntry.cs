using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // One achievement of the achievements window: its name, its description (a hidden one's only once it is unlocked),
    // its icon, and for one unlocked by reaching a value the way there so far.
    public class AchievementEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private Image icon;
        [SerializeField] private Slider progressSlider;

        public void setAchievement(AbstractAchievement achievement)
        {
            // Text and icons come from the achievement data looked up by the achievement's name.
            // Only the completed state and progress come from the tracked achievement.
            AchievementData data = ScriptableSingleton<AchievementDataManager>.Instance.getAchievementData(achievement.name);
            nameText.text = I18N.GetString(data.displayName);
            // A hidden achievement shows only a placeholder until it is completed.
            descriptionText.text = data.isHidden && !achievement.completed ? I18N.GetString("Hidden achievement") : I18N.GetString(data.description);
            icon.sprite = achievement.completed ? data.achievedIcon : data.unachievedIcon;

            AbstractProgressableAchievement progressable = achievement as AbstractProgressableAchievement;
            // The bar is shown only for achievements unlocked by reaching a value. All others show
            // none.
            progressSlider.gameObject.SetActive(progressable != null);
            if (progressable != null)
            {
                progressSlider.value = progressable.getUnlockProgress();
            }
        }
    }
}
