/*
 * Plays a short camera-flash effect. animateFlash starts a coroutine that shows the flash object,
 * and its light when park lights should be on, then shrinks both before hiding the flash.
 */
using System.Collections;
using UnityEngine;

public class Cellphone : ToolItem
{
	public GameObject flash;

	public Light flashLight;

	protected override void Awake()
	{
		base.Awake();
		flash.gameObject.SetActive(false);
	}

	public void animateFlash()
	{
		StartCoroutine(flashAnim());
	}

	private IEnumerator flashAnim()
	{
		flash.gameObject.SetActive(true);
		flashLight.gameObject.SetActive(GameController.Instance.park.lightsShouldBeOn());
		float t = 0f;
		while (t < 1f)
		{
			// t rises by 6 per second, so scale falls from 1 and intensity from 2 down to 0 in
			// about 1/6 s.
			t = Mathf.Clamp01(t + Time.deltaTime * 6f);
			flash.transform.localScale = Vector3.one * (1f - t);
			flashLight.intensity = 2f * (1f - t);
			yield return null;
		}
		flash.gameObject.SetActive(false);
	}
}
