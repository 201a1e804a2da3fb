/*
 * Cross-fades between two image slots when the weather changes. The idle slot gets the current
 * weather sprite, becomes active and moves behind the visible one, then fades in over about one
 * unscaled second. The old slot then fades out over another second and is deactivated, and the
 * slots swap roles. The fade starts only while the object is active in the hierarchy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class WeatherCurrentVisualizer : MonoBehaviour
    {
        public Image[] weatherImages;
        private int activeImageIndex;

        private void Awake()
        {
            EventManager.Instance.OnWeatherChanged += onWeatherChanged;
        }

        private void onWeatherChanged()
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(animateWeatherChange());
            }
        }

        IEnumerator animateWeatherChange()
        {
            // Only the first two images are used; the index alternates 0, 1, 0.
            int nextImageIndex = (activeImageIndex + 1) % 2;

            Image nextImage = weatherImages[nextImageIndex];
            Image currentImage = weatherImages[activeImageIndex];

            nextImage.sprite = GameController.Instance.park.weatherController.getCurrentWeatherSprite();
            nextImage.gameObject.SetActive(true);
            // As the first sibling the new image draws beneath the current one. Fading the top
            // image out afterwards reveals it without a gap.
            nextImage.transform.SetAsFirstSibling();

            float t = 0f;
            while (t < 1f)
            {
                t = t + Time.unscaledDeltaTime;
                Color nextColor = nextImage.color;
                // Lerp clamps t, so a last step past 1 still ends at full alpha.
                nextColor.a = Mathf.Lerp(0, 1, t);
                nextImage.color = nextColor;
                yield return null;
            }

            t = 0f;
            while (t < 1f)
            {
                t = t + Time.unscaledDeltaTime;
                Color currentColor = currentImage.color;
                currentColor.a = Mathf.Lerp(1, 0, t);
                currentImage.color = currentColor;
                yield return null;
            }

            currentImage.gameObject.SetActive(false);

            activeImageIndex = nextImageIndex;
        }
    }
}
