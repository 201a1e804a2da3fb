/*
 * Scrolls the lift texture vertically in step with the ride's lift speed, running Update only
 * while the renderer is visible; setTrackedRide must be called before the first visible frame.
 */
using UnityEngine;

public class ChainLiftAnimator : MonoBehaviour
{
	private Material materialInstance;

	private TrackedRide trackedRide;

	private int texturePropertyID;

	private Vector2 uvOffset = Vector2.zero;

	private void Awake()
	{
		OnBecameInvisible();
		texturePropertyID = Shader.PropertyToID("_MainTex");
	}

	private void Start()
	{
		materialInstance = GetComponent<Renderer>().material;
	}

	private void Update()
	{
		// The offset moves by minus liftSpeed times 8/3 each second, so a liftSpeed of 3 shifts it
		// by -8 per second; it is never wrapped.
		uvOffset.y += (0f - trackedRide.liftSpeed) * 0.33333334f * 8f * Time.deltaTime;
		materialInstance.SetTextureOffset(texturePropertyID, uvOffset);
	}

	public void setTrackedRide(TrackedRide trackedRide)
	{
		this.trackedRide = trackedRide;
	}

	private void OnBecameVisible()
	{
		base.enabled = true;
	}

	private void OnBecameInvisible()
	{
		base.enabled = false;
	}
}
