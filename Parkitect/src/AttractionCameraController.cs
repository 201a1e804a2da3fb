/*
 * Puts the view inside a tracked ride. attachToRide disables the main camera controller, enables
 * this object and parents it to a free seat of the first train, 0.4 units up. Enabling also
 * retargets culling to Camera.main.
 */
using UnityEngine;

public class AttractionCameraController : MonoBehaviour
{
	private void OnEnable()
	{
		CullingGroupManager.Instance.setTargetCamera(Camera.main);
	}

	public void attachToRide(Attraction attraction)
	{
		GameController.Instance.cameraController.gameObject.SetActive(false);
		base.gameObject.SetActive(true);
		TrackedRide trackedRide = attraction as TrackedRide;
		Seat freeSeat = trackedRide.Track.trains[0].getFreeSeat();
		base.transform.parent = freeSeat.transform;
		base.transform.localPosition = new Vector3(0f, 0.4f, 0f);
		base.transform.localRotation = Quaternion.identity;
	}
}
