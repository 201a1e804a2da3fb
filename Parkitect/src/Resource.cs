/*
 * A resource asset holds a display name, a texture, a base cost and consumable effects, and hands
 * out fresh ResourceSettings bound to itself. Its interest score takes the strongest need it
 * relieves for a person. Its cost is adjusted by any supply shortage or surplus event the park
 * currently applies to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Resource : ReferenceableScriptableObject, IExtractString
{
    [SerializeField]
    private string displayName;
    [NonSerialized]
    private string __colorizedName;
    public Texture resourceTexture;
    [SerializeField]
    private float costs;
    public ConsumableEffect[] effects;

    public ResourceSettings getResourceSettings() {

        ResourceSettings resourceSettings = new ResourceSettings();
        resourceSettings.resource = this;

        return resourceSettings;
    }

    /// <summary>
    /// Keeps the maximum, not the sum, over effects of normalizedSigmoid of the relevant need times
    /// the effect's size. Only negative hunger, thirst or tiredness changes and positive happiness
    /// changes count, and a resource with none of these returns 0.
    /// </summary>
    public float calculateInterestFor(Person person) {

	    float interest = 0;

	    foreach (ConsumableEffect effect in effects) {
            switch (effect.affectedStat) {
                case ConsumableEffect.AffectedStat.HUNGER:
                    if (effect.amount < 0) interest = Mathf.Max(interest, Utility.normalizedSigmoid(0, 1, person.Hunger)*Mathf.Abs(effect.amount));
                    break;
                case ConsumableEffect.AffectedStat.THIRST:
                    if (effect.amount < 0) interest = Mathf.Max(interest, Utility.normalizedSigmoid(0, 1, person.Thirst) * Mathf.Abs(effect.amount));
                    break;
                case ConsumableEffect.AffectedStat.TIREDNESS:
                    if (effect.amount < 0) interest = Mathf.Max(interest, Utility.normalizedSigmoid(0, 1, person.Tiredness) * Mathf.Abs(effect.amount));
                    break;
                case ConsumableEffect.AffectedStat.HAPPINESS:
                    if (effect.amount > 0) interest = Mathf.Max(interest, Utility.normalizedSigmoid(0, 1, 1-person.Happiness) * Mathf.Abs(effect.amount));
                    break;
            }
	    }

	    return interest;
    }

    public float getCosts() {
        float costs = this.costs;

        // Without a running park the base cost is returned. Shortage and surplus multipliers can
        // both apply; for example, base 1 with increase 2 and decrease 0.5 gives 1.
        if (GameController.Instance != null && GameController.Instance.park != null) {
            if (GameController.Instance.park.randomEventManager.supplyShortageEvent.isResource(this)) {
                costs = costs * GameController.Instance.park.randomEventManager.supplyShortageEvent.increase;
            }
            if (GameController.Instance.park.randomEventManager.supplySurplusEvent.isResource(this)) {
                costs = costs * GameController.Instance.park.randomEventManager.supplySurplusEvent.decrease;
            }
        }

        return costs;
    }

    public void setDisplayName(string displayName) {
        this.displayName = displayName;
    }

    public void setCosts(float costs) {
        this.costs = costs;
    }

    public string getName() {
        return I18N.GetString(displayName);
    }

    public string getColorizedName() {
        // Built once and cached, so later setDisplayName calls don't change it.
        if (__colorizedName == null) {
            __colorizedName = "<color=#eb33ff>" + getName() +"</color>";
        }
        return __colorizedName;
    }
    
    public IEnumerable<object> extractString() {
        yield return displayName;
    }
}
