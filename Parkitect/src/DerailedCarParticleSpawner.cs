/*
 * Spawns a small particle effect at every contact point of each collision, and plays a light
 * impact sound only when relative speed exceeds 0.5 (squared magnitude above 0.25).
 */
using UnityEngine;

public class DerailedCarParticleSpawner : MonoBehaviour
{
	private void OnCollisionEnter(Collision collision)
	{
		ContactPoint[] contacts = collision.contacts;
		for (int i = 0; i < contacts.Length; i++)
		{
			ContactPoint contactPoint = contacts[i];
			Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO, contactPoint.point, Quaternion.identity);
		}
		if (collision.relativeVelocity.sqrMagnitude > 0.25f)
		{
			ScriptableSingleton<SoundAssetManager>.Instance.rideImpactLight.playFlat(base.transform);
		}
	}
}
