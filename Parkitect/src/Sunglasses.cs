/*
 * Weather sets the worth of sunglasses: value is 0.5 over average cloudiness, clamped to 1..8 (8
 * at zero cloudiness). Interest is (1 − cloudiness) × 0.2, but it is zero in rain, for non-guests
 * and for guests already owning sunglasses.
 */
using UnityEngine;

public class Sunglasses : WearableProduct {
    public override float calculateValueFor(Person person) {
        if (GameController.Instance.park.weatherController.Month.AverageCloudiness <= 0)
            return 8;
        return Mathf.Clamp(0.5f/GameController.Instance.park.weatherController.Month.AverageCloudiness, 1, 8);
    }

    public override float calculateInterestFor(Person person) {
        if (!(person is Guest) || ((Guest)person).isInInventory<Sunglasses>()) return 0;

        if (GameController.Instance.park.weatherController.IsRaining) {
            return 0;
        }
        
        return (1-GameController.Instance.park.weatherController.Month.AverageCloudiness) * 0.2f;
    }
}
