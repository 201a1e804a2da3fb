/*
 * Darkens a person after a zap and fades their custom colours back to normal over 180 seconds.
 * Start has the person think a translated thought, resets tiredness, sets the sugar boost and
 * attaches smoke to the head. Update removes the smoke after 90 seconds and the component itself
 * after 180. OnDestroy removes the smoke if it is still there.
 */
using UnityEngine;

public class Zapped : MonoBehaviour {
    private const float duration = 180F;

    private Color zappedColor = new Color(0.1F, 0.08F, 0.04F);

    private Person person;

    // store the default and zapped versions of the person's color
    private Color[] defaultColors;
    private Color[] zappedColors;

    // elapsed time
    private float time;

    // reference to the smoke to create on the person's head
    private ParticleSystem zappedParticles;

    private void Awake() {
        this.person = GetComponent<Person>();

        CustomColorsAbstract colorsAbstract = GetComponent<CustomColorsAbstract>();

        if (colorsAbstract != null) {
            // save the default colors 
            this.defaultColors = colorsAbstract.getColors();

            // create a zapped color list
            this.zappedColors = new Color[this.defaultColors.Length];
        }
    }

    private void Start() {
        this.person.think(new Thought(I18N.GetString("Ouch!"), Thought.Emotion.NEUTRAL, null));
        this.person.Tiredness = 0;
        this.person.SugarBoost = 1;
        
        this.zappedParticles = Instantiate(ScriptableSingleton<AssetManager>.Instance.zappedSmokeGO);
        this.zappedParticles.transform.parent = this.person.head.transform;
        this.zappedParticles.transform.localPosition = Vector3.zero;
    }

    private void Update() {
        // Without a CustomColorsAbstract on the person, zappedColors stays null and Update does
        // nothing.
        if (this.zappedColors != null) {
            this.time += Time.deltaTime;

            for (int i = 0; i < this.zappedColors.Length; ++i) {
                // Blends from the zapped colour back to each default: at 45 seconds the factor is
                // 0.25, and past 180 it clamps to 1.
                this.zappedColors[i] = Color.Lerp(this.zappedColor, this.defaultColors[i],
                    Mathf.InverseLerp(0F, duration, this.time));
            }

            CustomColorsUtility.recursiveApply(this.zappedColors, transform, false, false);

            if (this.time > 90 && this.zappedParticles != null) {
                Destroy(this.zappedParticles.gameObject);
                this.zappedParticles = null;
            }

            if (this.time > duration) {
                Destroy(this);
            }
        }
    }

    private void OnDestroy() {
        if (this.zappedParticles != null) {
            Destroy(this.zappedParticles.gameObject);
        }
    }
}
