using UnityEngine;

public class Fly : MonoBehaviour {
	float maxFlightHeight;
	private float speed;

	private float heightPhaseOffset;
	private float circlePhaseOffset;
	private float radiusPhaseOffset;

	private float spiralCount;

	private float killVelocity;
	private bool killed = false;

	private Vector3 landingPos;
	private float r = 0;

	private void Awake() {
		// Starts disabled until a renderer reports visible, so flies that are never seen skip
		// Update.
		OnBecameInvisible();

		//random offset in the sin() waves
		heightPhaseOffset = Random.Range(0, 2 * Mathf.PI);
		circlePhaseOffset = Random.Range(0, 2 * Mathf.PI);
		radiusPhaseOffset = Random.Range(0, 2 * Mathf.PI);

		//wie oft schraubt es sich in einem Kreis
		spiralCount = Random.Range(2f, 4f);

		// Magnitude is 1.5 to 3 with a random sign, so flies circle in either direction.
		speed = Random.Range(1.5f, 3) * (Random.Range(0, 2) == 0 ? -1 : 1);
		maxFlightHeight = Random.Range(0.2f, 0.4f);
		landingPos.y = 0.05f;

		//random landing point
		landingPos.x = Random.Range(-0.1f, 0.1f);
		landingPos.z = Random.Range(-0.1f, 0.1f);
	}

	/// <summary>
	/// Runs only while visible and turns to face the camera each frame, so Camera.main must exist.
	/// </summary>
	private void Update() {
		//keep current position for modification
		var pos = transform.localPosition;

		//calculate new position
		if (killed) {
			// A killed fly rises faster and spirals wider each frame and is destroyed above local
			// y 10.
			pos.y += killVelocity * Time.deltaTime;
			r += Time.deltaTime / 20;
			killVelocity += Time.deltaTime / 2;
			if (pos.y > 10) Destroy(this.gameObject);
		} else {
			// Height swings from landingPos.y up to landingPos.y + maxFlightHeight, e.g. 0.05 to
			// 0.35.
			pos.y = landingPos.y + (1 + Mathf.Sin(Time.time * speed + heightPhaseOffset)) / 2 * maxFlightHeight;
			// Radius scales with height: at y 0.3, r lies between -0.15 and 0.15.
			r = pos.y / 2 * Mathf.Sin(Time.time / 4 * speed + radiusPhaseOffset);
		}

		pos.x = landingPos.x + r * Mathf.Cos(Time.time * speed * spiralCount + circlePhaseOffset);
		pos.z = landingPos.z + r * Mathf.Sin(Time.time * speed * spiralCount + circlePhaseOffset);

		//set current position to new position
		transform.localPosition = pos;

		//set phaseOffset to continue cool waves
		heightPhaseOffset += Time.deltaTime;
		circlePhaseOffset += Time.deltaTime;
		radiusPhaseOffset += Time.deltaTime;

		//camera facing
		transform.forward = Camera.main.transform.position - transform.position;
	}

	void OnBecameVisible() {
		this.enabled = true;
	}

	void OnBecameInvisible() {
		this.enabled = false;
	}

	public void Kill() {
		killed = true;
	}
}
