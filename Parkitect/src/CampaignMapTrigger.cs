/*
 * Makes a map decoration appear when a ScenarioConnection's unlock progress passes this trigger's
 * position. In Awake it stays visible if its side of the connection is already done, unless that
 * scenario is the last unlocked one; otherwise it hides and subscribes to OnUnlockDistanceChanged.
 * trigger runs at most once: it unsubscribes, shows the object, plays the start sound and runs a
 * drop or grow animation that ends with the stop sound.
 */
using UnityEngine;

public class CampaignMapTrigger : MonoBehaviour
{
	public enum UnlockType
	{
		CONNECTS_FROM,
		CONNECTS_TO,
	}

	public enum AnimationType
	{
		DROP,
		GROW,
		GROW_Y
	}

	public ScenarioConnection connection;
	public UnlockType unlockType;
	public CaldavoEvent startSound;
	public CaldavoEvent stopSound;
	public GameObject plopParticlesGO;

	/// <summary>
	/// Compared against the connection's unlock distance; the trigger fires once the distance is
	/// greater than this value.
	/// </summary>
	[HideInInspector]
	public float position;
	public AnimationType animationType;
	
	private bool hasBeenTriggered;

	void Awake() {
		if (!shouldBeTriggered()) {
			gameObject.SetActive(false);

			connection.OnUnlockDistanceChanged += onUnlockDistanceChanged;
		}
		else {
			hasBeenTriggered = true;
		}
	}

	void onUnlockDistanceChanged(float distance) {
		if (distance > position) {
			trigger();
		}
	}

	private bool shouldBeTriggered() {
		switch (unlockType) {
		case UnlockType.CONNECTS_FROM:
			return connection.connectsFrom.isCompleted() && !connection.connectsFrom.scenarioGUID.Equals(CampaignProgress.Instance.getLastCompletedScenarioUnlockGUID());
		case UnlockType.CONNECTS_TO:
			// Checks the target's unlocked state, but the exclusion still compares connectsFrom's
			// GUID with the last unlock GUID.
			return connection.connectsTo.isUnlocked() && !connection.connectsFrom.scenarioGUID.Equals(CampaignProgress.Instance.getLastCompletedScenarioUnlockGUID());
		}

		return false;
	}

	void trigger() {
		if (!hasBeenTriggered) {
			hasBeenTriggered = true;

			connection.OnUnlockDistanceChanged -= onUnlockDistanceChanged;
			gameObject.SetActive(true);
			startSound.playFlat(transform);

			switch (animationType) {
			case AnimationType.DROP:
				StartCoroutine(animateDrop());
				break;
			case AnimationType.GROW:
				StartCoroutine(animateGrow(Vector3.zero));
				break;
			case AnimationType.GROW_Y:
				StartCoroutine(animateGrow(new Vector3(1, 0, 1)));
				break;
			}
		}
	}

	/// <summary>
	/// Raises the object one unit and grows it from zero over 0.25 real seconds. It then lowers it
	/// back over 0.5 seconds, snaps it to the exact height and spawns the particles there.
	/// </summary>
	private System.Collections.IEnumerator animateDrop() {
		Vector3 position = transform.position;
		float targetY = position.y;
		position.y += 1;
		float startY = position.y;
		transform.position = position;

		Vector3 startScale = Vector3.zero, scale = startScale;
		Vector3 targetScale = transform.localScale;
		transform.localScale = scale;

		float t = 0;

		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / (15f / 60f));
			scale = Mathfx.Sinerp(startScale, targetScale, t);
			transform.localScale = scale;

			yield return null;
		}

		t = 0;

		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / (30f / 60f));
			position.y = Mathfx.Coserp(startY, targetY, t);
			transform.position = position;

			yield return null;
		}

		position.y = targetY;
		transform.position = position;

		if (plopParticlesGO != null) {
			GameObject go = Instantiate(plopParticlesGO);
			go.transform.position = position;
		}

		stopSound.playFlat(transform);
	}

	/// <summary>
	/// Eases from startScale to the object's original scale over one real second. GROW_Y passes (1,
	/// 0, 1), so x and z start at 1 while y starts at 0.
	/// </summary>
	private System.Collections.IEnumerator animateGrow(Vector3 startScale) {
		float duration = 1;
		Vector3 scale = startScale;
		Vector3 targetScale = transform.localScale;
		transform.localScale = scale;

		float t = 0;

		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / duration);
			scale = Mathfx.Berp(startScale, targetScale, t);
			transform.localScale = scale;

			yield return null;
		}

		stopSound.playFlat(transform);
	}
}
