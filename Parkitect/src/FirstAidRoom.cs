/*
 * Shop that sick guests seek out; its fan spins up while it is open and connected, and update
 * events run only while it is on screen.
 */
using UnityEngine;

public class FirstAidRoom : AdmissionShop, IUpdateEvent {

    public Transform fan;
    float fanSpeed;

    public const float DIRT_RATING_FACTOR = 1f;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    public void eventUpdate(){
		// Speeds up by 2 per frame and slows by 4, clamped to 0–500 degrees per second of
		// rotation.
		if( opened && getConnected().Length > 0){
			fanSpeed += 2f;
		}else{
			fanSpeed -= 4f;
		}

		if( fanSpeed > 500 ){
			fanSpeed = 500;
		}

		if( fanSpeed < 0){
			fanSpeed = 0;
		}

		fan.Rotate(Vector3.up, fanSpeed*Time.deltaTime);
    }

	void OnBecameVisible() {
		ObjectEventManager.enable(this);
	}

	void OnBecameInvisible() {
		ObjectEventManager.disable(this);
	}

	public override float gaugeInterest(Person person) {
        // Past the sickness threshold interest is forced to 1, bypassing the base gauge.
        if (person.Nausea > Person.nauseaThresholdIsSick) {
            return 1f;
        }else{
            return base.gaugeInterest(person);   
        }
	}

    protected override float calculateInterest(Person person) {
        float nausea = person.Nausea;
        // Nausea under 0.25 gives no interest; above it, interest is scaled from 1 toward
        // dirtinessThresholdNeedsCleaning as dirtiness rises.
        if (nausea < 0.25f) {
            return 0;
        }else{
            return Mathf.Clamp01(nausea) * Mathf.Lerp(1, dirtinessThresholdNeedsCleaning, dirtiness);
        }
    }

    public override float calculateRealisticValueFor(Person person){
        float nausea = person.Nausea;
        // Quadratic in nausea; nausea 1 gives 175/56 + 105/56 = 5.
        float realistic = (175f / 56f) * nausea * nausea + (105f / 56f) * nausea;
        return getIndividuallyAdjustedValue(realistic, person);
    }

    public override float calculatePerceivedValueFor(Person person){
        float nausea = person.Nausea;
        // Perceived value never falls below the realistic one; the cubic term is 52.08 - 43.75 +
        // 11.67 = 20 at nausea 1.
        float perceived = Mathf.Max(calculateRealisticValueFor(person), 
                                    52.0833f * nausea * nausea * nausea - (2450f/56f) * nausea * nausea + 11.6667f * nausea);
        return getIndividuallyAdjustedValue(perceived, person);
    }

	public override float getMinWalkRange() {
		return 0.4f;
	}

	public override float getMaxWalkRange() {
		return 0.6f;
	}

    public bool isFull() {
        // Counts as full at six people on the block.
        return PeopleOnBlock >= 6;
    }

    public override VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(-0.4f);
    }
}
