/*
 * Sizes and places four border pieces to outline a sizeX × sizeZ rectangle around this object's
 * origin. Borders are rebuilt on Awake, on inspector edits through OnValidate, and on setSize.
 */
using UnityEngine;

public class BuildAreaIndicator : MonoBehaviour {
    [SerializeField] private GameObject borderXMin;
    [SerializeField] private GameObject borderXMax;
    [SerializeField] private GameObject borderZMin;
    [SerializeField] private GameObject borderZMax;

    [SerializeField] private float sizeX = 1.0f;
    [SerializeField] private float sizeZ = 1.0f;

    [SerializeField] private float borderWidth = 0.04f;
    [SerializeField] private float borderHeight = 0.02f;

    public BuildAreaIndicator() {
    }

    private void Awake() {
        this.updateBorders();
    }

    private void OnValidate() {
        this.updateBorders();
    }

    public void setSize(float x, float z) {
        this.sizeX = x;
        this.sizeZ = z;

        this.updateBorders();
    }

    /// <summary>
    /// Each border's length is the side plus borderWidth, so neighbouring pieces overlap at the
    /// corners. Example: sizeX = 2 puts the X borders at x = ±1, and the Z borders are 2.04 long.
    /// </summary>
    private void updateBorders() {
        this.borderXMin.transform.localScale = new Vector3(borderWidth, borderHeight, sizeZ + borderWidth);
        this.borderXMax.transform.localScale = new Vector3(borderWidth, borderHeight, sizeZ + borderWidth);
        this.borderZMin.transform.localScale = new Vector3(sizeX + borderWidth, borderHeight, borderWidth);
        this.borderZMax.transform.localScale = new Vector3(sizeX + borderWidth, borderHeight, borderWidth);

        this.borderXMin.transform.localPosition = new Vector3(-sizeX / 2f, 0, 0);
        this.borderXMax.transform.localPosition = new Vector3(sizeX / 2f, 0, 0);
        this.borderZMin.transform.localPosition = new Vector3(0, 0, -sizeZ / 2f);
        this.borderZMax.transform.localPosition = new Vector3(0, 0, sizeZ / 2f);
    }
}
