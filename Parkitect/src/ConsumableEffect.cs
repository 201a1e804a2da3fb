/*
 * One stat change that a resource applies to a person, scaled by a multiplier chosen by the
 * caller.
 */
using UnityEngine;

[System.Serializable]
public class ConsumableEffect {

	public enum AffectedStat {
		HUNGER, THIRST, HAPPINESS, TIREDNESS, SUGARBOOST
	}

	public AffectedStat affectedStat;
	public float amount;

	/// <summary>
	/// Adds amount × multiplicator to the chosen stat. Hunger and thirst changes also raise toilet
	/// urgency by 20% and 40% of their absolute size, so thirst -0.5 adds 0.2 urgency.
	/// </summary>
	public void applyTo(Person person, float multiplicator) {
		float amount = this.amount * multiplicator;

        switch (affectedStat) {
            case AffectedStat.HUNGER:
                person.Hunger += amount;
                break;
            case AffectedStat.THIRST:
                person.Thirst += amount;
                break;
            case AffectedStat.HAPPINESS:
                person.Happiness += amount;
                break;
            case AffectedStat.TIREDNESS:
                person.Tiredness += amount;
                break;
            case AffectedStat.SUGARBOOST:
                person.SugarBoost += amount;
                break;
        }

        if (affectedStat == AffectedStat.THIRST) {
            person.ToiletUrgency += Mathf.Abs(amount) * 0.4f;
        } else if (affectedStat == AffectedStat.HUNGER) {
            person.ToiletUrgency += Mathf.Abs(amount) * 0.2f;
        }
    }
}
