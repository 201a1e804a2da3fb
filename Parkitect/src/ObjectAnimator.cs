/*
 * Base for one-shot animations: Start launches the subclass coroutine, which must call
 * triggerAnimationFinished to notify listeners and remove this component.
 */
using System.Collections;
using UnityEngine;

public abstract class ObjectAnimator : MonoBehaviour
{
	public delegate void OnAnimationFinishedHandler();

	public event OnAnimationFinishedHandler OnAnimationFinished;

	private void Start()
	{
		StartCoroutine(animate());
	}

	protected abstract IEnumerator animate();

	protected void triggerAnimationFinished()
	{
		if (this.OnAnimationFinished != null)
		{
			this.OnAnimationFinished();
		}
		UnityEngine.Object.Destroy(this);
	}
}
