/*
 * Shows one guest rating: the guest's name, and emoji sprites for the prices rating and the
 * experiences rating.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingEntry : MonoBehaviour
    {
        public TextMeshProUGUI name;
        public Image prices;
        public Image experiences;

        public Sprite happy;
        public Sprite neutral;
        public Sprite sad;
        
        public void SetRating(Rating rating)
        {
            name.text = rating.ratingPersonName;
            prices.sprite = getEmojiFor(rating.pricesRating);
            experiences.sprite = getEmojiFor(rating.experiencesRating);
        }

        private Sprite getEmojiFor(float rating)
        {
            // Ratings above 0.7 are happy and ratings above 0.3 are neutral. An exact 0.7 is
            // therefore neutral and an exact 0.3 is sad.
            if (rating > 0.7)
            {
                return happy;
            }

            if (rating > 0.3)
            {
                return neutral;
            }

            return sad;
        }
    }
}
