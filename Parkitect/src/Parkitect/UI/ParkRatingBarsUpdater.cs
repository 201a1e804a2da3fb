/*
 * Keeps rating bars and their percentage labels in step with the park's ratings, and lists recent
 * individual ratings as entry objects. On enable it subscribes to rating changes, rebuilds the
 * list and snaps every bar to its current value. Each later change rebuilds the list and restarts
 * one animation that eases the bars toward their new values over several seconds. The subscription
 * is dropped on disable. Awake is an empty virtual hook so a subclass can initialise itself.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingBarsUpdater : MonoBehaviour
    {
        public TextMeshProUGUI happinessRatingValueText;
        public Slider happinessRatingBar;

        public TextMeshProUGUI tirednessRatingValueText;
        public Slider tirednessRatingBar;

        public TextMeshProUGUI hungerRatingValueText;
        public Slider hungerRatingBar;

        public TextMeshProUGUI thirstRatingValueText;
        public Slider thirstRatingBar;

        public TextMeshProUGUI experiencesRatingValueText;
        public Slider experiencesRatingBar;

        public TextMeshProUGUI decorationRatingValueText;
        public Slider decorationRatingBar;

        public TextMeshProUGUI pricesRatingValueText;
        public Slider pricesRatingBar;

        public TextMeshProUGUI cleanlinessRatingValueText;
        public Slider cleanlinessRatingBar;

        public TextMeshProUGUI overallRatingValueText;
        public Slider overallRatingBar;

        public Transform parkRatingParent;

        protected virtual void Awake()
        {
        }

        private void OnEnable()
        {
            EventManager.Instance.OnParkRatingChanged += updateParkRatings;
            updateParkRatings();
            // A factor of 1 sets each bar straight to its target, with no easing.
            updateRatings(1);
        }

        private void OnDisable()
        {
            // While the game is quitting, it returns early and leaves the subscription in place.
            if (GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnParkRatingChanged -= updateParkRatings;
        }

        private void updateParkRatings()
        {
            foreach (Transform transform in parkRatingParent)
            {
                // Destroy takes effect at the end of the frame, so old and new entries share the
                // parent until then.
                Destroy(transform.gameObject);
            }

            foreach (Rating parkRating in GameController.Instance.park.parkInfo.getRecentParkRatings())
            {
                ParkRatingEntry parkRatingGo =
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.parkRatingGO);
                parkRatingGo.SetRating(parkRating);
                parkRatingGo.transform.SetParent(parkRatingParent, false);
            }

            // Uses the string form, so the stop by name can end the coroutine started by name and
            // only one animation runs.
            StopCoroutine("animateUpdateRating");
            StartCoroutine("animateUpdateRating");
        }

        private IEnumerator animateUpdateRating()
        {
            float t = 0f;
            while (t < 1f)
            {
                // t grows by a tenth per unscaled second, so it reaches 1 after about ten seconds.
                t += Time.unscaledDeltaTime / 10f;
                updateRatings(t);
                yield return null;
            }
        }

        private void updateRatings(float t)
        {
            // Each bar moves from its own current value toward the target by a growing factor, so
            // it closes in quickly and lands exactly once t is 1. Labels show the bar value, not
            // the target.
            happinessRatingBar.value = Mathf.Lerp(happinessRatingBar.value,
                GameController.Instance.park.parkInfo.RatingHappiness, t);
            happinessRatingValueText.text = TextUtility.formatPercentage(happinessRatingBar.value);

            tirednessRatingBar.value = Mathf.Lerp(tirednessRatingBar.value,
                GameController.Instance.park.parkInfo.RatingTiredness, t);
            tirednessRatingValueText.text = TextUtility.formatPercentage(tirednessRatingBar.value);

            hungerRatingBar.value = Mathf.Lerp(hungerRatingBar.value,
                GameController.Instance.park.parkInfo.RatingHunger, t);
            hungerRatingValueText.text = TextUtility.formatPercentage(hungerRatingBar.value);

            thirstRatingBar.value = Mathf.Lerp(thirstRatingBar.value,
                GameController.Instance.park.parkInfo.RatingThirst, t);
            thirstRatingValueText.text = TextUtility.formatPercentage(thirstRatingBar.value);

            experiencesRatingBar.value = Mathf.Lerp(experiencesRatingBar.value,
                GameController.Instance.park.parkInfo.RatingExperiences, t);
            experiencesRatingValueText.text = TextUtility.formatPercentage(experiencesRatingBar.value);

            decorationRatingBar.value = Mathf.Lerp(decorationRatingBar.value,
                GameController.Instance.park.parkInfo.RatingDecoration, t);
            decorationRatingValueText.text = TextUtility.formatPercentage(decorationRatingBar.value);

            pricesRatingBar.value = Mathf.Lerp(pricesRatingBar.value,
                GameController.Instance.park.parkInfo.RatingPriceSatisfaction, t);
            pricesRatingValueText.text = TextUtility.formatPercentage(pricesRatingBar.value);
            
            cleanlinessRatingBar.value = Mathf.Lerp(cleanlinessRatingBar.value,
                GameController.Instance.park.parkInfo.RatingCleanliness, t);
            cleanlinessRatingValueText.text = TextUtility.formatPercentage(cleanlinessRatingBar.value);
            
            overallRatingBar.value = Mathf.Lerp(overallRatingBar.value,
                GameController.Instance.park.parkInfo.getOverallRating(), t);
            overallRatingValueText.text = TextUtility.formatPercentage(overallRatingBar.value);
        }

    }
}
