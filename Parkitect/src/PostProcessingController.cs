/*
 * Exposes the scene's post-processing volume through a static Instance set in Awake and toggles or
 * tunes single effects in its profile. Reading PostProcessVolume.profile gives this volume its own
 * copy of the profile, so changes here leave the shared asset alone, and OnDestroy destroys that
 * copy. Each setter does nothing when the profile lacks that effect.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingController : MonoBehaviour {
    private const bool sharedEditing = false;

    private PostProcessProfile postProcessProfile;
    private static PostProcessingController __instance;

    public static PostProcessingController Instance {
        get { return PostProcessingController.__instance; }
    }

    // Use this for pre-initialization
    private void Awake() {
        PostProcessingController.__instance = this;
        this.postProcessProfile = GetComponent<PostProcessVolume>().profile;
    }

    private void OnDestroy() {
        Destroy(this.postProcessProfile);
    }

    public void enableBloom(bool value) {
        Bloom bloom;
        if (this.postProcessProfile.TryGetSettings(out bloom)) {
            // Sets both the override flag and the value, and also activates or deactivates the
            // whole effect.
            bloom.enabled.Override(value);
            bloom.enabled.value = value;
            bloom.active = value;
        }
    }

	public void enableScreenSpaceReflections(bool value)
	{
		ScreenSpaceReflections ssr;
		if (this.postProcessProfile.TryGetSettings (out ssr)) {
			ssr.enabled.value = value;
		}
	}

    public void setAmbientOcclusionIntensity(float value) {
        AmbientOcclusion ambientOcclusion;
        if (this.postProcessProfile.TryGetSettings(out ambientOcclusion)) {
            ambientOcclusion.intensity.value = value;
        }
    }
}
