/*
 * Bobs the object along bounceTranslation around its starting local position in a sine wave, on
 * unscaled time so it keeps moving while the game is paused.
 */
using UnityEngine;

public class BuildIndicatorArrowAnimator : MonoBehaviour {
  public Vector3 bounceTranslation = Vector3.forward * 0.15f;
  private float pos;
  private Vector3 startingPos;

  private void Awake() {
    startingPos = transform.localPosition;
  }

  private void Update() {
    // The phase grows 5 radians per real second, so one full cycle takes about 1.26 s.
    pos += Time.unscaledDeltaTime * 5f;
    transform.localPosition = startingPos + bounceTranslation * Mathf.Sin(pos);
  }
}
