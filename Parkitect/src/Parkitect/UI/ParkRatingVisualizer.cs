/*
 * Shows the overall park rating as the fill amount of an Image, coloured from a gradient, and
 * places the rating tooltip on an arc around it. Park start and rating changes restart an
 * animation that eases fill and colour toward the new rating over about ten unscaled seconds.
 * While the tooltip is fully shown, the animation also moves it along with the value. Pointer
 * enter shows the tooltip at the current rating, and pointer exit hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public ParkRatingTooltip parkRatingTooltip;
        public float tooltipLocationRadius = 180f;
        public float minTooltipAngle = 26f;
        public float maxTooltipAngle = 78f;

        public Gradient ratingLevelGradient;
        public float tooltipArrowLength = 25f;

        private Image image;

        private RectTransform rectTransform;

        private void Awake()
        {
            image = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
            EventManager.Instance.OnStartPlayingPark += updateRating;
            EventManager.Instance.OnParkRatingChanged += updateRating;
        }

        private void Start()
        {
            // The initial fill is set directly; the colour is only set by the animation.
            image.fillAmount = GameController.Instance.park.parkInfo.getOverallRating();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            parkRatingTooltip.show();
            updateTooltip(GameController.Instance.park.parkInfo.getOverallRating(), 1f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            parkRatingTooltip.hide();
        }

        private void updateRating()
        {
            // Coroutines cannot start on an inactive object, so the update is skipped while it is
            // hidden.
            if (gameObject.activeInHierarchy)
            {
                StopCoroutine("animateUpdateRating");
                StartCoroutine("animateUpdateRating");
            }
        }

        System.Collections.IEnumerator animateUpdateRating()
        {
            float overallRating = GameController.Instance.park.parkInfo.getOverallRating();
            float t = 0f;
            // Starts from the displayed fill, so a restarted animation continues from where the
            // previous one stopped.
            float lerpedOverallRating = image.fillAmount;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / 10f;
                lerpedOverallRating = Mathf.Lerp(lerpedOverallRating, overallRating, t);
                if (parkRatingTooltip.getIsActive())
                {
                    updateTooltip(lerpedOverallRating, t);
                }

                image.color = ratingLevelGradient.Evaluate(lerpedOverallRating);
                image.fillAmount = lerpedOverallRating;

                yield return null;
            }
        }

        private void updateTooltip(float overallRating, float t)
        {
            parkRatingTooltip.rectTransform.position = getTooltipLocation(overallRating);
            // Forces the moved rect to update now, within the same frame.
            parkRatingTooltip.rectTransform.ForceUpdateRectTransforms();
        }

        private Vector3 getTooltipLocation(float rating)
        {
            // Maps a rating of 0 to 1 onto 0 to 90 degrees, then clamps it to the min and max
            // angle. For example, 0.5 gives 45 degrees and a local offset of about (127, 127) at
            // radius 180, while 0.1 gives 9 degrees, which is raised to 26.
            float angle = rating * Mathf.PI / 2 * Mathf.Rad2Deg;
            angle = Mathf.Clamp(angle, minTooltipAngle, maxTooltipAngle);
            angle *= Mathf.Deg2Rad;
            Vector3 offset = new Vector3(tooltipLocationRadius * Mathf.Cos(angle),
                tooltipLocationRadius * Mathf.Sin(angle), 0);
            // The offset is in this object's local space, measured counter-clockwise from its x
            // axis.
            return transform.TransformPoint(offset);
        }

        private Vector3 getPointToLocation(float rating)
        {
            float angle = rating * Mathf.PI / 2;
            Vector3 point = new Vector3(rectTransform.sizeDelta.x * Mathf.Cos(angle),
                rectTransform.sizeDelta.x * Mathf.Sin(angle), 0);
            point = transform.TransformPoint(point);
            Vector3 diff = (point - parkRatingTooltip.transform.position).normalized;
            return parkRatingTooltip.transform.position + diff * tooltipArrowLength;
        }
    }
}
