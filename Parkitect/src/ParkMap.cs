using UnityEngine;

public class ParkMap : Product {
    
    public override float calculateValueFor( Person person ) {
        // Value is attractions/4, clamped to 0.75–8; 12 attractions give 3.
        return Mathf.Clamp(GameController.Instance.park.getAttractions().Count * 2f / 8f, 0.75f, 8);
	}

    public override float calculateInterestFor(Person person) {
        // Non-guests and map owners have no interest; for others, interest is 0.8 × the fraction
        // of 30 reached by attractions plus shops.
        if( person is Guest == false ||  (person as Guest).ownsParkMap ) {
            return 0;
        }else{
            return Mathf.InverseLerp(0, 30, GameController.Instance.park.getAttractions().Count + GameController.Instance.park.getShops().Count) * 0.8f;
        }
	}
}
