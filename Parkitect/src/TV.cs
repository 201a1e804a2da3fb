/*
 * A path attachment whose screen shows the shared TV image material, switched to a broken variant
 * when vandalized. Initialize has TVImageController set up only for placed, serialized TVs.
 */
using UnityEngine;

public class TV : PathAttachment {
    public override void Initialize() {
        base.Initialize();

        if (!isPreview && !dontSerialize) {
            TVImageController.Instance.setup();
        }
    }

    protected override void updateVandalizedState() {
        base.updateVandalizedState();

        if (hasBeenVandalized) {
            setMaterial(TVImageController.Instance.tvImageBrokenMaterialInstance);
        } else {
            setMaterial(TVImageController.Instance.tvImageMaterialInstance);
        }
    }

    private void setMaterial(Material material) {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) { 
            // In Unity, sharedMaterials returns an array copy, so the edited array must be
            // assigned back.
            Material[] mats = renderer.sharedMaterials;
            for (int i = 0; i < mats.Length; ++i) {
                // Only the three recognised screen materials are swapped, and every other material
                // is kept.
                if (mats[i] == ScriptableSingleton<AssetManager>.Instance.tvImageMaterial || 
                    mats[i] == TVImageController.Instance.tvImageMaterialInstance || 
                    mats[i] == TVImageController.Instance.tvImageBrokenMaterialInstance) {
                    mats[i] = material;
                }
            }
            renderer.sharedMaterials = mats;
        }
    }
}
