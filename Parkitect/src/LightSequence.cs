using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The running lights of a flat ride: a bulb mesh drawn at every light position, lit in a chasing pattern that moves
/// on one light every stepDuration seconds, each light in one of the ride's light colours (customColors, which the
/// player can change).
/// </summary>
public class LightSequence : MonoBehaviour, ILightEffect
{
    public Color[] customColors = new Color[0];

    public Transform[] lights = new Transform[0];

    public Mesh lightMesh;

    public Material lightMaterial;

    [Tooltip("Seconds until the pattern moves on by one light")]
    public float stepDuration = 0.25f;

    [Tooltip("Every chaseLength-th light is lit; 1 lights all of them")]
    public int chaseLength = 3;

    /// <summary>
    /// Looked up once and shared by all instances.
    /// </summary>
    private static readonly int colorPropertyID = Shader.PropertyToID("_Color");

    private MaterialPropertyBlock propertyBlock;

    private bool isEnabled = true;

    private void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
    }

    private void LateUpdate()
    {
        // DrawMesh draws for a single frame only, so this must run every frame.
        draw(null, false);
    }

    public void setEnabled(bool enabled)
    {
        isEnabled = enabled;
    }

    public bool getEnabled()
    {
        return isEnabled;
    }

    public void setCustomColors(Color[] colors)
    {
        if (colors == null)
        {
            return;
        }

        // Only as many colours as both arrays hold are copied, so the length never changes and
        // missing entries keep their old colour.
        for (int i = 0; i < colors.Length && i < customColors.Length; i++)
        {
            customColors[i] = colors[i];
        }
    }

    /// <summary>
    /// Whether the light with the given index is lit at the current point of the sequence.
    /// </summary>
    private bool isLit(int lightIndex)
    {
        // A chaseLength of 0 or less is treated as 1, avoiding modulo by zero.
        int length = Mathf.Max(1, chaseLength);
        // stepDuration is at least 0.01 to avoid dividing by zero. E.g. Time.time 1.1 with 0.25
        // gives step 4, and with length 3 lights 2, 5, 8 are lit.
        int step = Mathf.FloorToInt(Time.time / Mathf.Max(0.01f, stepDuration));
        return (lightIndex + step) % length == 0;
    }

    private Color getLightColor(int lightIndex)
    {
        if (customColors.Length == 0)
        {
            return Color.white;
        }

        // Colours repeat along the lights, e.g. with 2 colours light 3 gets colour 1.
        return customColors[lightIndex % customColors.Length];
    }

    /// <summary>
    /// Draws the lit lights for the given camera (all cameras for null); nothing while disabled unless forced.
    /// </summary>
    public void draw(Camera camera, bool forceDraw = false)
    {
        if ((!isEnabled && !forceDraw) || lightMesh == null || lightMaterial == null)
        {
            return;
        }

        // draw can be called from outside before Awake has run.
        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null || !isLit(i))
            {
                continue;
            }

            propertyBlock.SetColor(colorPropertyID, getLightColor(i));
            // A null camera draws in every camera, and the bulbs never cast shadows.
            Graphics.DrawMesh(lightMesh, lights[i].localToWorldMatrix, lightMaterial, gameObject.layer, camera, 0, propertyBlock, ShadowCastingMode.Off);
        }
    }
}
