/*
 * Recycles its GameObject, or its parent when destroyParent is set, on the first Update after the
 * ParticleSystem on the same object is missing or no longer alive.
 */
using UnityEngine;

public class ParticleSystemEntity : Entity {
    
	private ParticleSystem particleSystemInstance;

    public bool destroyParent = false;

    private void Awake() {
        particleSystemInstance = GetComponent<ParticleSystem>();
    }

    private void Update() {
		if (particleSystemInstance == null || !particleSystemInstance.IsAlive()) {
            var objectToDestroy = this.gameObject;
            if(destroyParent) objectToDestroy = transform.parent.gameObject;

            objectToDestroy.Recycle();
		}
	}

}
