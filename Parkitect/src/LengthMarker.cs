/*
 * Lays out a dimension line for a span of tiles: two half-bars, two end borders and a label with
 * the tile count. The span is inclusive, so start 2 and end 5 gives bounds 4 and the label "4".
 * Each half-bar gets x scale 1.6 (4 minus 0.8 margin, halved), and the borders sit at ±2. With
 * start equal to end the marker hides itself.
 */
using UnityEngine;

public class LengthMarker : MonoBehaviour {
  public GameObject length1;
  public GameObject length2;
  public GameObject border1;
  public GameObject border2;
  public TMPro.TextMeshPro text;

  public void setLength(float start, float end) {
    float bound = Mathf.Abs(end - start);
    gameObject.SetActive(bound != 0);

    float bounds = bound + 1;
    float length = bounds - 0.8f; //0.4 at each side as margins
    text.text = bounds.ToString();

    Vector3 lengthScale = length1.transform.localScale;
    lengthScale.x = length / 2f;
    length1.transform.localScale = lengthScale;
    // The negative x scale mirrors the second half-bar so it faces the first.
    lengthScale.x = -lengthScale.x;
    length2.transform.localScale = lengthScale;

    Vector3 borderPosition = length2.transform.localPosition;
    borderPosition.x = bounds / 2f;
    length2.transform.localPosition = borderPosition;
    border2.transform.localPosition = borderPosition;
    borderPosition.x = -borderPosition.x;
    length1.transform.localPosition = borderPosition;
    border1.transform.localPosition = borderPosition;
  }
}
