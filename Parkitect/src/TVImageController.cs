using UnityEngine;

/// <summary>
/// The picture of all TVs: one shared material instance that shows the frames of the TV image sheet (frames side
/// by side) one after the other, and one for broken TVs.
/// </summary>
public class TVImageController : MonoBehaviour
{
    /// <summary>
    /// The sheet holds frameCount frames side by side. Each one is shown for frameDuration seconds,
    /// so the whole loop lasts 4 × 6 = 24 s.
    /// </summary>
    private const int frameCount = 4;
    private const float frameDuration = 6f;

    public Material tvImageMaterialInstance { get; private set; }
    public Material tvImageBrokenMaterialInstance { get; private set; }

    private static TVImageController __instance;
    private int frame;
    private float frameTime;

    public static TVImageController Instance
    {
        get
        {
            if (__instance == null)
            {
                // Made lazily on first access as a new object of its own.
                __instance = new GameObject("TVImageController").AddComponent<TVImageController>();
            }

            return __instance;
        }
    }

    /// <summary>
    /// Makes the material instances on first use.
    /// </summary>
    public void setup()
    {
        AssetManager assetManager = ScriptableSingleton<AssetManager>.Instance;
        // Creates each instance only once, so repeated setup calls keep the existing materials.
        if (tvImageMaterialInstance == null && assetManager.tvImageMaterial != null)
        {
            tvImageMaterialInstance = new Material(assetManager.tvImageMaterial);
        }

        if (tvImageBrokenMaterialInstance == null && assetManager.tvImageBrokenMaterial != null)
        {
            tvImageBrokenMaterialInstance = new Material(assetManager.tvImageBrokenMaterial);
        }
    }

    private void Update()
    {
        // Does not animate until setup has made the material.
        if (tvImageMaterialInstance == null)
        {
            return;
        }

        frameTime += Time.deltaTime;
        if (frameTime < frameDuration)
        {
            return;
        }

        // Subtracting keeps the overshoot, so frames stay 6 s apart on average even with uneven
        // frame times.
        frameTime -= frameDuration;
        frame = (frame + 1) % frameCount;
        // For example, frame 2 of 4 gives an offset of 0.5, which shows the third quarter of the
        // sheet.
        tvImageMaterialInstance.mainTextureOffset = new Vector2((float)frame / frameCount, 0);
    }

    private void OnDestroy()
    {
        if (tvImageMaterialInstance != null)
        {
            // Both instances were made with new Material in setup, so this object owns them and
            // destroys them.
            Destroy(tvImageMaterialInstance);
        }

        if (tvImageBrokenMaterialInstance != null)
        {
            Destroy(tvImageBrokenMaterialInstance);
        }
    }
}
