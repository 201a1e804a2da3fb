/*
 * Per-person stats tab. setObject writes the trait list and the preferred ride intensity once per
 * bound person. A coroutine animates the seven status bars; each cycle it sets the arrows from the
 * bars' current values, eases the bars toward the person's live stats over about one second of
 * scaled time, then waits one second. Every bar access is null-conditional, so a layout may leave
 * any bar unset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Parkitect.UI
{
    public class PersonStatsTab : ObjectInfoTab<Person>
    {
        [SerializeField]
        private PersonStatusBar happinessStatusBar;
        [SerializeField]
        private PersonStatusBar tirednessStatusBar;
        [SerializeField]
        private PersonStatusBar hungerStatusBar;
        [SerializeField]
        private PersonStatusBar thirstStatusBar;
        [SerializeField]
        private PersonStatusBar toiletStatusBar;
        [SerializeField]
        private PersonStatusBar nauseaStatusBar;
        [SerializeField]
        private PersonStatusBar immersionStatusBar;
        [SerializeField]
        private TextMeshProUGUI preferredRideIntensityText;
        [SerializeField]
        private TextMeshProUGUI traitsText;

        public override void setObject(Person person)
        {
            base.setObject(person);

            var traitStrings = new List<string>();

            if (person.isVandal)
            {
                traitStrings.Add(I18N.GetString("Vandal"));
            }

            // Each trait pair uses strict thresholds, so 0.25 and 0.75 themselves give no trait.
            // Example: a non-vandal with NauseaTolerance 0.1, Patience 0.5, Grumpiness 0.9 and
            // middling other values gets "Weak Stomach, Grumpy".
            if (person.NauseaTolerance < 0.25f)
            {
                traitStrings.Add(I18N.GetString("Weak Stomach"));
            }
            else if (person.NauseaTolerance > 0.75f)
            {
                traitStrings.Add(I18N.GetString("Strong Stomach"));
            }

            if (person.Patience < 0.25f)
            {
                traitStrings.Add(I18N.GetString("Impatient"));
            }
            else if (person.Patience > 0.75f)
            {
                traitStrings.Add(I18N.GetString("Patient"));
            }

            if (person.Grumpiness < 0.25f)
            {
                traitStrings.Add(I18N.GetString("Cheerful"));
            }
            else if (person.Grumpiness > 0.75f)
            {
                traitStrings.Add(I18N.GetString("Grumpy"));
            }

            // The low side uses Person.tidinessThresholdLitterer rather than 0.25.
            if (person.Tidiness < Person.tidinessThresholdLitterer)
            {
                traitStrings.Add(I18N.GetString("Litterer"));
            }
            else if (person.Tidiness > 0.75f)
            {
                traitStrings.Add(I18N.GetString("Tidy"));
            }

            if (person.Generosity < 0.25f)
            {
                traitStrings.Add(I18N.GetString("Stingy"));
            }
            else if (person.Generosity > 0.75f)
            {
                traitStrings.Add(I18N.GetString("Generous"));
            }
        
            // Traits are joined in the order checked above, with a fallback line when none apply.
            if (traitStrings.Count > 0)
            {
                traitsText.text = string.Join(", ", traitStrings.ToArray());   
            }
            else
            {
                traitsText.text = I18N.GetString("No special traits");
            }

            //preferred intensity rating
            if (this.preferredRideIntensityText != null)
            {
                var minIntensity = TextUtility.getIntensityRatingTier(person.getMinIntensity());
                var maxIntensity = TextUtility.getIntensityRatingTier(person.getMaxIntensity());

                // Equal tiers show once; different tiers read "min - max".
                var text = minIntensity;
                if (maxIntensity != minIntensity) text += " - " + maxIntensity;
                preferredRideIntensityText.text = I18N.GetString("Preferred ride intensity: {0}", text);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The coroutine runs its first arrow update and a small lerp step at once. The snap
            // with t of 1 that follows puts the bars on the live values before the arrows are
            // updated again.
            StartCoroutine(updateValues());

            updateValues(1f);
            updateArrowIndicators();
        }

        private IEnumerator updateValues()
        {
            while (true)
            {
                // Runs before the lerp so the arrows compare the bars' old positions with the
                // current stats.
                updateArrowIndicators();

                var t = 0f;
                while (t < 1f)
                {
                    // Without a divisor, t reaches 1 after about a second. Each step lerps from
                    // the bar's current value rather than from a fixed start.
                    t += Time.deltaTime;
                    updateValues(t);
                    
                    yield return null;
                }

                yield return new WaitForSeconds(1f);
            }
        }

        private void updateValues(float t)
        {
            //lerp the stats in a speed relative to the elapsed time
            happinessStatusBar?.lerpValue(getObject().Happiness, t);
            tirednessStatusBar?.lerpValue(getObject().Tiredness, t);
            hungerStatusBar?.lerpValue(getObject().Hunger, t);
            thirstStatusBar?.lerpValue(getObject().Thirst, t);
            toiletStatusBar?.lerpValue(getObject().ToiletUrgency, t);
            nauseaStatusBar?.lerpValue(getObject().Nausea, t);
            immersionStatusBar?.lerpValue(getObject().Immersion, t);
        }

        private void updateArrowIndicators()
        {
            happinessStatusBar?.updateArrowIndicator(getObject().Happiness);
            tirednessStatusBar?.updateArrowIndicator(getObject().Tiredness);
            hungerStatusBar?.updateArrowIndicator(getObject().Hunger);
            thirstStatusBar?.updateArrowIndicator(getObject().Thirst);
            toiletStatusBar?.updateArrowIndicator(getObject().ToiletUrgency);
            nauseaStatusBar?.updateArrowIndicator(getObject().Nausea);
            immersionStatusBar?.updateArrowIndicator(getObject().Immersion);
        }
    }
}
