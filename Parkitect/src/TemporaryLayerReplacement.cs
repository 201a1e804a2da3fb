/*
 * Swaps a GameObject's layer temporarily, keeping the Awake-time layer and restoring it when Kill
 * removes the component.
 */
using UnityEngine;

public class TemporaryLayerReplacement : MonoBehaviour {
    int oldLayer;

    private void Awake() {
        oldLayer = gameObject.layer;
    }

    public void setLayer(int layer) {
        gameObject.layer = layer;
    }

    public void Kill() {
        gameObject.layer = oldLayer;
        Destroy(this);
    }
}
