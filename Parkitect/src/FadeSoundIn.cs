/*
 * Starts the attached AudioSource at zero volume and raises it to targetVolume over fadeDuration
 * unscaled seconds along a Hermite ease.
 */
using System.Collections.Generic;
using UnityEngine;

public class FadeSoundIn : MonoBehaviour
{
	public float fadeDuration = 1.5f;

	public float targetVolume = 1f;

	private AudioSource audioSource;

	private void Start()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		base.StartCoroutine(this.fadeAudioIn());
	}

	private IEnumerator<WaitForSeconds> fadeAudioIn()
	{
		this.audioSource.volume = 0f;
		this.audioSource.Play();
		float t = 0f;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime / this.fadeDuration;
			this.audioSource.volume = Mathfx.Hermite(0f, this.targetVolume, t);
			yield return null;
		}
		// t can pass 1 on the last step, so the exact target volume is set once the loop ends.
		this.audioSource.volume = this.targetVolume;
	}
}
