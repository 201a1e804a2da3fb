/*
 * Wearables score interest from season, a free body slot and temperature fit, and derive a value
 * of 3 to 8 from that interest.
 */
using UnityEngine;

public class WearableProduct : Product {

    public BodyLocation bodyLocation;
    public TemperaturePreference temperaturePreference;
    public SeasonalPreference seasonalPreference = SeasonalPreference.NONE;
    public bool hideOnRides;
    public bool dontHideHair;

    public override float calculateValueFor(Person person) {
        return 3 + Mathf.Lerp(0, 5, calculateInterestFor(person));
    }

    public override float calculateInterestFor(Person person) {
        
        float interest = 0.5f;
        
        if (seasonalPreference != SeasonalPreference.NONE) {
            // Compares numeric values, so both enums must list seasons in the same order.
            if ((int)Calendar.getSeason() != (int)seasonalPreference) {
                return 0;
            }

            interest *= 1.5f;
        }

        // not interesting if the person already wears something in this location
        foreach (WearableProduct wearable in person.getFromInventory<WearableProduct>()) {
            if (wearable.bodyLocation == bodyLocation) {
                return 0;
            }
        }

        float temperaturePreferenceFit = Utility.getTemperaturePreferenceFit(temperaturePreference);
        
        // Fit is cubed before the 0.25–1.75 lerp: a fit of 1 turns 0.5 into 0.875, or 0.75 in
        // season into 1.3125, which is clamped to 1.
        interest *= Mathf.Lerp(0.25f, 1.75f, temperaturePreferenceFit*temperaturePreferenceFit*temperaturePreferenceFit);

        return Mathf.Clamp01(interest);
    }

    public enum BodyLocation {HEAD, FACE, BACK}

    public enum SeasonalPreference {WINTER, SPRING, SUMMER, AUTUMN, NONE}
}
