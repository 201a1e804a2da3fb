/*
 * Turns a person's head toward nearby interesting objects through the animator. LateUpdate counts
 * down a lock timer, now and then drops or replaces the locked object through findNewLookAtTarget,
 * and eases a body-relative rotation toward it, feeding the angles into two head parameters.
 * Coroutines fade a head animation layer in when tracking starts and out when it stops. The
 * component runs only while visible, and Kill fades the layer out before destroying the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeadLook : MonoBehaviour {
	private const float fovAngleLimit = 75f;
	private const float lookRadius = 5f;

	private Person person;

	private Vector3 currentLookAt;
	private Quaternion currentRotation;
	private int headLayerIndex;
	private bool isTracking;
	private bool isKilled;
	private VisuallyInterestingObject lookAtLockedOn;
	private float remainingLockTimeCountdown;

	private List<VisuallyInterestingObject> nearbyObjects = new List<VisuallyInterestingObject>();

	private void Awake() {
		person = GetComponentInParent<Person>();
		headLayerIndex = person.animator.GetLayerIndex("Head Layer");

		// default rotation: looking straight ahead
		currentLookAt = person.head.transform.position + person.transform.forward;
		Vector3 dir = currentLookAt - person.head.transform.position;
		currentRotation = Quaternion.LookRotation(dir, Vector3.Cross(person.transform.forward, Vector3.down) );
		person.animator.SetFloat(Person.animationParamHeadVertical,0f);
		person.animator.SetFloat(Person.animationParamHeadHorizontal,0f);

		// The component starts disabled when the person is already invisible.
		if(!person.isVisible) {
			OnBecameInvisible();
		}
	}

	public void Kill() {
		StartCoroutine(stopAndKill());
	}

	private void findNewLookAtTarget() {
		VisuallyInterestingObjectsManager.Instance.getNearbyObjects(nearbyObjects, person.transform.position, lookRadius, 5);
		if(nearbyObjects.Count > 0) {

			// Candidates are tried in list order and the first that passes wins. The object's
			// value acts as a chance, so 0.3 passes about 30% of rolls, and a current lock can
			// only be replaced by an object worth at least as much.
			for(int i=0;i<nearbyObjects.Count;i++) {
				Vector3 posDelta = nearbyObjects[i].transform.position - person.head.transform.position;
				if(Vector3.Angle(person.transform.forward, posDelta) > fovAngleLimit) {
					continue;
				}
				if(lookAtLockedOn != null && lookAtLockedOn.value > nearbyObjects[i].value) {
					continue;
				}
				if(Random.value > nearbyObjects[i].value) {
					continue;
				}
				lookAtLockedOn = nearbyObjects[i];
				return;
			}
		}
	}

	private void LateUpdate() {
		remainingLockTimeCountdown -= Time.deltaTime;
		if(remainingLockTimeCountdown < 0f) {
			// When the timer runs out, the lock is dropped one time in five before the search; the
			// next check comes after 5 to 15 seconds.
			if(Random.value < 0.2f) {
				lookAtLockedOn = null;
			}
			findNewLookAtTarget();
			remainingLockTimeCountdown = Random.Range(5f,15f);
		}

		Vector3 newLookAt = person.head.transform.position + person.transform.forward;
		if(lookAtLockedOn != null) {
			Vector3 posDelta = lookAtLockedOn.transform.position - person.head.transform.position;
			float angle = Vector3.Angle(person.transform.forward, posDelta);
			if(angle > fovAngleLimit || posDelta.sqrMagnitude > lookRadius*lookRadius) {
				lookAtLockedOn = null;
				// Leaving the field of view or the look radius drops the lock and skips this
				// frame's head update.
				return;
			}
			newLookAt = lookAtLockedOn.transform.position;

			Person personLockedOn = lookAtLockedOn.GetComponent<Person>();
			if(personLockedOn != null) {
				// For a person, the look is aimed at the head rather than at the object's origin.
				newLookAt = personLockedOn.head.transform.position;
			}

			if(!isTracking) {
				StartCoroutine(startTracking());
			}
		} else if(isTracking) {
			StartCoroutine(stopTracking());
		}

		Vector3 dir = newLookAt - person.head.transform.position;
		Quaternion targetRotation = Quaternion.LookRotation(dir, person.transform.up);
		// The rotation is moved into the body's local space, so the animator gets angles relative
		// to where the body faces.
		targetRotation = Quaternion.Inverse(person.transform.rotation) * targetRotation;

		// The head turns faster when the person is rested: Tiredness 0 gives a speed of 3.5 and
		// Tiredness 1 gives 2.5.
		float speed = 2.5f + (1f - person.Tiredness)*1f;
		currentRotation = Quaternion.Lerp(currentRotation, targetRotation, Time.deltaTime * speed);
		person.animator.SetFloat(Person.animationParamHeadVertical, Mathf.DeltaAngle(currentRotation.eulerAngles.y, 0));
		person.animator.SetFloat(Person.animationParamHeadHorizontal, Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0));
		
	}

	private void OnBecameVisible() {
		if(!isKilled) {
			enabled = true;
		}
	}

	private void OnBecameInvisible() {
		enabled = false;
	}

	private IEnumerator startTracking() {
		isTracking = true;
		float t = 0;
		while(t < 1) {
			// t advances by twice the frame time, so each fade takes about half a second.
			t = Mathf.Clamp01(t+Time.deltaTime*2);
			person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(0f, 1f, t));
			yield return null;
		}
	}

	private IEnumerator stopTracking() {
		isTracking = false;
		float t = 0;
		while(t < 1) {
			t = Mathf.Clamp01(t+Time.deltaTime*2);
			person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(1f, 0f, t));
			yield return null;
		}
	}

	private IEnumerator stopAndKill() {
		isKilled = true;
		// Disabling the component stops LateUpdate, but the fade-out still runs because disabling
		// a MonoBehaviour does not stop its coroutines; isKilled stops OnBecameVisible from
		// enabling it again.
		enabled = false;
		yield return StartCoroutine(stopTracking());
		Destroy(this);
	}
}
