/*
 * Item whose ingredient effects trickle onto the holder over duration seconds, after which it is
 * depleted and, depending on two flags, removed and/or killed.
 */
using UnityEngine;

public abstract class OngoingEffectProduct : Product, ITickedWhileIdleItem {
    public int duration;
    public bool removeFromInventoryWhenDepleted;
    public bool destroyWhenDepleted;
    
    [Serialized]
    float usedTime;

	public void tick(Person person, float deltaTime) {
		// Each tick applies deltaTime/duration of every effect, so duration 100 and a 0.5 s tick
		// apply 0.5%. Once usedTime exceeds duration, onDepleted runs instead of the effects.
		usedTime += deltaTime;
        if (usedTime > duration) {
            onDepleted(person);
            return;
        }

        ProductSettings settings = null;
        if( boughtFrom != null ){
            settings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
        }

        foreach (Ingredient ingredient in ingredients) {
            float percentage = 1;
            if( settings != null ){
                percentage = settings.getResourceSetting(ingredient.resource).percentage;
            }

            foreach (ConsumableEffect consumableEffect in ingredient.resource.effects) {
                consumableEffect.applyTo(person, percentage * ingredient.defaultAmount * deltaTime / duration);
            }
        }
    }

    public virtual void onDepleted( Person person ) {
        if (removeFromInventoryWhenDepleted) {
			person.removeFromInventory(this);
        }

        if (destroyWhenDepleted) {
            Kill();
        }
    }
}
