/*
 * Umbrellas are worth the rain chance × 60, clamped to 1..15 (a chance of 0.1 gives 6, and rain
 * gives 15). Interest is 0.85 in rain or the rain chance otherwise, and zero for non-guests or
 * owners. Sounds play when the umbrella is shown or hidden.
 */
using UnityEngine;

public class Umbrella : Product {
    public CaldavoEvent openSound;
    public CaldavoEvent closeSound;

    public override float calculateValueFor(Person person) {
        return Mathf.Clamp((GameController.Instance.park.weatherController.IsRaining ? 1 : GameController.Instance.park.weatherController.Month.RainChance)*10 / (1/6f), 1, 15);
    }

    public override float calculateInterestFor(Person person) {
        if (!(person is Guest) || ((Guest)person).isInInventory<Umbrella>()) return 0;
        
        if (GameController.Instance.park.weatherController.IsRaining) {
            return 0.85f;
        }
        return GameController.Instance.park.weatherController.Month.RainChance;
    }

    protected override void onShow() {
        base.onShow();
        openSound.playFlat(transform, false);
    }

    protected override void onHide() {
        base.onHide();
        closeSound.playFlat(transform, false);
    }
}
