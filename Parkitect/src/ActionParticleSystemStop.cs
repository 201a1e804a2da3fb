using UnityEngine;

public class ActionParticleSystemStop : IQueuedAction {
	public ParticleSystem particleSystem;
	public bool withChildren;

	public void trigger() {
		if (particleSystem != null) {
			particleSystem.Stop(withChildren);
		}

		particleSystem = null;
	}

	/// <summary>
	/// withChildren also stops child particle systems; the default stops only this one.
	/// </summary>
	public void set(ParticleSystem particleSystem, bool withChildren = false) {
		this.particleSystem = particleSystem;
		this.withChildren = withChildren;
	}
}
