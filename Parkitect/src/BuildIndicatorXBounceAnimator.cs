/*
 * Pulses the object's x and y scale around its starting scale on unscaled time, with a wider and
 * faster swing than the plain bounce animator.
 */
using UnityEngine;

public class BuildIndicatorXBounceAnimator : MonoBehaviour {
  private float pos;

  private Vector3 defaultScale;

  private float scaleRange = 0.25f;
  private float scaleSpeed = 5f;

  private void Start() {
    defaultScale = transform.localScale;
  }

  private void Update() {
    pos += Time.unscaledDeltaTime * scaleSpeed;

    Vector3 scale = defaultScale;
    // This reduces to 1 + sin(pos) * 0.25, so the factor swings between 0.75 and 1.25, one cycle
    // about every 1.26 s.
    float factor = 1f + ((Mathf.Sin(pos) + 1f) * scaleRange) - scaleRange;
    scale.x *= factor;
    scale.y *= factor;
    transform.localScale = scale;
  }
}
