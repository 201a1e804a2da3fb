/*
 * Plays the scenario-complete sequence on the campaign map. On a first completion it frames the
 * scenario's trophy with this camera, blurs the main view, shows the overlay and music, and waits
 * for a mouse click. It then lifts the trophy away while fading everything out, and drops it back
 * in place. On a repeat completion it only waits. Both paths then spawn the token effects, move
 * the marker from the old token count to the new one, and disable this object. Update keeps the
 * camera orbiting the pivot that renderTrophyUnlock sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Timeline;

using TMPro;

using UnityStandardAssets.ImageEffects;

public class TrophyUnlockCamera : MonoBehaviour 
{
    public Canvas scenarioCompleteCanvas;
    public Canvas lensFlareCanvas;
    public PostProcessVolume postProcessVolume;
    public TextMeshProUGUI completedScenarioMessage;

    public ScreenWipeImageEffect screenWipeImageEffect;
    public AnimationCurve wipeAnimationCurve;

    private Camera trophyCamera;
    private GameObject trophy;
    private Vector3 pivot;
    private const float defaultRotationSpeed = 10;
    /// <summary>
    /// Orbit speed in degrees per second; reset to 10 for each unlock and raised to 210 while the
    /// trophy flies away.
    /// </summary>
    private float rotationSpeed;

    private void Awake()
    {
        trophyCamera = GetComponent<Camera>();
    }

    private void renderTrophyUnlock(GameObject trophy)
    {
        rotationSpeed = defaultRotationSpeed;

        trophy.gameObject.SetActive(true);
        trophy.transform.position = new Vector3(-100, -100, -100);

        bool first = false;
        var bounds = new Bounds();
        foreach (var renderer in trophy.GetComponentsInChildren<Renderer>())
        {
            if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;
            if (!renderer.gameObject.activeInHierarchy) continue;

            // The first qualifying renderer seeds the box, because encapsulating into a default
            // Bounds would pull in the world origin.
            if (!first)
            {
                bounds = renderer.bounds;
                first = true;
                continue;
            }

            bounds.Encapsulate(renderer.bounds);
        }

        float sd = QualitySettings.shadowDistance;

        // Half the box diagonal is the radius of a sphere that encloses the whole trophy.
        float heightRadius =  bounds.size.magnitude / 2;

        float fovWidth = 2.0f * Mathf.Atan(Mathf.Tan(trophyCamera.fieldOfView * Mathf.Deg2Rad / 2) * trophyCamera.aspect) * Mathf.Rad2Deg;
        float fovMin = Mathf.Min(trophyCamera.fieldOfView, fovWidth);
        // The narrower of the vertical and horizontal views decides the fit: a radius of 2 with a
        // 60 degree view gives 2 / sin 30° = 4.
        float distanceToCenter = heightRadius / Mathf.Sin(fovMin * Mathf.Deg2Rad / 2);

        trophyCamera.transform.position = bounds.center;

        if (trophyCamera.orthographic)
        {
            trophyCamera.transform.position -= (heightRadius + 1) * trophyCamera.transform.forward;

            trophyCamera.orthographicSize = heightRadius;
        }
        else
        {
            trophyCamera.transform.position -= distanceToCenter * trophyCamera.transform.forward;

            // The far plane reaches past the trophy by its diagonal plus 10, and the lens flare
            // canvas sits 10 in front of the far plane, behind the trophy.
            trophyCamera.farClipPlane = distanceToCenter + bounds.size.magnitude + defaultRotationSpeed;
            lensFlareCanvas.planeDistance = trophyCamera.farClipPlane - defaultRotationSpeed;
            trophyCamera.nearClipPlane = 0.5f;
        }

        pivot = trophy.transform.position;
    }

    public IEnumerator animateTrophy(ScenarioMarker completedScenarioMarker)
    {
        var previousTokenCount = CampaignProgress.Instance.getPreviousTokenCount(completedScenarioMarker.scenarioGUID);
        var tokenCount = CampaignProgress.Instance.getTokenCount(completedScenarioMarker.scenarioGUID);

        // The marker shows the old token count until the token effects have played.
        completedScenarioMarker.setUnlockState(previousTokenCount);

        var scenarioCompleteCanvasGroup = scenarioCompleteCanvas.GetComponent<CanvasGroup>();
        var lensFlareCanvasGroup = lensFlareCanvas.GetComponent<CanvasGroup>();

        if (previousTokenCount == 0)
        {
            trophy = completedScenarioMarker.trophy;

            // The resting pose is saved before renderTrophyUnlock moves the trophy, so it can be
            // dropped back there later.
            var finalTrophyPosition = trophy.transform.position;
            var finalTrophyRotation = trophy.transform.rotation;

            renderTrophyUnlock(completedScenarioMarker.trophy);

            // Reveal trophy effects
            var blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            blur.enabled = true;
            blur.blurSize = 3;
            scenarioCompleteCanvas.gameObject.SetActive(true);
            scenarioCompleteCanvasGroup.alpha = 1;
            lensFlareCanvasGroup.alpha = 1;
            postProcessVolume.weight = 1;
            screenWipeImageEffect.weight = 1;
            completedScenarioMessage.text = I18N.GetString("You finished {0}!", completedScenarioMarker.scenarioFile.getName());

            SoundAssetManager.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 0;
            CampaignMapController.Instance.splashMenu.backgroundMusicMapInstance.SetVolume(0);

            yield return new WaitForSecondsRealtime(0.75f);

            SoundAssetManager.Instance.introMusicTrophyUnlock.play2D();
            SoundAssetManager.Instance.backgroundMusicTrophyUnlock.play2D();

            var t = 0.0F;
            while (t < 1.0F)
            {
                // All timing uses unscaled time, so the sequence plays even when Time.timeScale is
                // zero; the wipe follows wipeAnimationCurve over 1.5 seconds.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
                screenWipeImageEffect.weight = wipeAnimationCurve.Evaluate(t);
                yield return null;
            }

            // Continues only once the left mouse button is held.
            while (true)
            {
                if (Input.GetMouseButton(0)) break;
                yield return null;
            }

            var trophyRaiseStartPosition = trophy.transform.position;

            SoundAssetManager.Instance.campaignTrophyAway.play2D();
            SoundAssetManager.Instance.backgroundMusicTrophyUnlock.stop();

            t = 0.0F;
            while (t < 1.0F)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3);
                // Over about a third of a second the trophy rises 10 units with cosine easing,
                // while the orbit speeds up and the overlays, post-processing and silenced audio
                // fade.
                trophy.transform.position = Vector3.Lerp(trophyRaiseStartPosition, trophyRaiseStartPosition + Vector3.up * defaultRotationSpeed, Mathfx.Coserp(0, 1, t));
                rotationSpeed = defaultRotationSpeed + t * 200;
                scenarioCompleteCanvasGroup.alpha = 1 - t;
                lensFlareCanvasGroup.alpha = Mathf.Clamp01(1 - t * 2);
                postProcessVolume.weight = 1 - t;
                SoundAssetManager.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = t;
                CampaignMapController.Instance.splashMenu.backgroundMusicMapInstance.SetVolume(t);
                yield return null;
            }

            t = 0.0F;
            while (t < 1.0F)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
                blur.blurSize = 3 - 3 * t;
                yield return null;
            }

            blur.enabled = false;

            trophy.transform.rotation = finalTrophyRotation;

            // The trophy falls from 10 units above its saved position back onto it in half a
            // second.
            var trophyFallStartPosition = finalTrophyPosition + Vector3.up * defaultRotationSpeed;
            t = 0.0F;
            while (t < 1.0F)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);
                trophy.transform.position = Vector3.Lerp(trophyFallStartPosition, finalTrophyPosition, t);
                yield return null;
            }

            scenarioCompleteCanvas.gameObject.SetActive(false);

            SoundAssetManager.Instance.campaignTrophyLand.play2D();
            ShockwaveController.Instance.addShockwave(trophy.transform.position, 2);
            CampaignMapController.Instance.cameraController.shake(0.25f, 0.05f);
        }
        else
        {
            // A repeat completion hides every overlay and only pauses for two real seconds.
            scenarioCompleteCanvas.gameObject.SetActive(false);
            scenarioCompleteCanvasGroup.alpha = 0;
            lensFlareCanvasGroup.alpha = 0;
            postProcessVolume.weight = 0;
            screenWipeImageEffect.weight = 0;
            yield return new WaitForSecondsRealtime(2.0f);
        }

        // Spawn tokens
        var tokenGet = Instantiate(AssetManager.Instance.tokenGetGO);
        tokenGet.transform.position = completedScenarioMarker.transform.position;
        var director = tokenGet.GetComponentInChildren<PlayableDirector>();
        var timelineAsset = director.playableAsset as TimelineAsset;
        // Track 1 is muted unless at least two new tokens were earned; going from 1 to 2 tokens
        // mutes it.
        timelineAsset.GetOutputTrack(1).muted = (tokenCount - previousTokenCount) < 2;
        // Rebuilding the graph makes the changed mute setting take effect.
        director.RebuildGraph();
        Destroy(tokenGet, 5);

        while (director.time < 1.66f) yield return null;

        // The flash appears once the token timeline has played 1.66 seconds; both effect objects
        // are destroyed 5 seconds after they spawn.
        var tokenFlash = Instantiate(AssetManager.Instance.tokenFlashGO);
        tokenFlash.transform.position = completedScenarioMarker.transform.position;
        Destroy(tokenFlash, 5);

        yield return new WaitForSecondsRealtime(0.2f);

        completedScenarioMarker.setUnlockState(tokenCount);

        gameObject.SetActive(false);
    }

    private void Update()
    {
        // RotateAround takes degrees and also turns the camera, so it keeps facing the pivot while
        // it orbits.
        trophyCamera.transform.RotateAround(pivot, Vector3.up, Time.unscaledDeltaTime * rotationSpeed);
    }
}
