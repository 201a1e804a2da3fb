/*
 * Scene-wide audio controller that sets mixer volumes from the camera zoom level and switches to a
 * music-forward mix while the game is paused or the track builder is open. Zoom changes apply at
 * once through setAudioVolumes unless music is enforced; entering or leaving the enforced state
 * runs a five-second volume transition instead. It listens to time-speed changes for pausing and
 * to park start for background music, and is reachable through Instance once Awake has run.
 */
using UnityEngine;
using Caldavo;
using Caldavo.Extended;
using System.Collections;

public class AudioController : MonoBehaviour
{

    public MConfig Config;
    [Header("SFX volume over zoom")]
    public AnimationCurve SfxVolumeOverZoom = new AnimationCurve();
    [Header("Voice volume over zoom")]
    public AnimationCurve VoVolumeOverZoom = new AnimationCurve();
    [Header("Ambiance volume over zoom")]
    public AnimationCurve AmbianceVolumeOverZoom = new AnimationCurve();
    private bool gamePaused;
    private bool trackBuilderOpened;
    private bool musicEnforced;
    private float zoomLevel;
    /// <summary>
    /// Last level passed to setAudioVolumes; the starting point for transitions and the volume at
    /// which background music starts.
    /// </summary>
    private float currentVolume;

    public static AudioController Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
        MSetup.Initialize(Config, null);
    }

    void OnEnable()
    {
        // Subscriptions happen only when a GameController exists; otherwise the controller reacts
        // only to direct calls.
        if(GameController.Instance != null) {
            EventManager.Instance.OnTimeSpeedChanged += onTimeSpeedChanged;
            EventManager.Instance.OnStartPlayingPark += onStartPlayingPark;
        }
    }

    void OnDisable()
    {
        if(GameController.Instance != null && GameController.Instance.isQuittingGame) {
            return;
        }
        EventManager.Instance.OnTimeSpeedChanged -= onTimeSpeedChanged;
        EventManager.Instance.OnStartPlayingPark -= onStartPlayingPark;
    }

    void onStartPlayingPark()
    {
        if (ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.isPlaying())
            return;
        // Music starts at the current mix level and is not restarted if it is already playing.
        ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.play2D(this.currentVolume);
    }

    public void setZoomLevel(float zoomLevel)
    {
        this.zoomLevel = zoomLevel;
        this.updateAudioMix();
    }

    public static void CleanUp()
    {
        MManager.Pool.StopAll();
    }

    void onTimeSpeedChanged(float oldSpeed, float newSpeed)
    {
        this.setGamePaused(newSpeed == 0);
    }

    void setGamePaused(bool value)
    {
        this.gamePaused = value;
        this.updateAudioMix();
    }

    public void setTrackBuilderOpened(bool value)
    {
        this.trackBuilderOpened = value;
        //A small delay is added on purpose, so that the music doesn't cut when you exit.
        //it's also to avoid spam when moving your mouse out of the game


        StopCoroutine("delayedUpdateMusicMix");
        // Closing the builder updates the mix at once, while opening it waits five real-time
        // seconds; the StopCoroutine above cancels any pending delay, so rapid toggles restart the
        // wait.
        if (!trackBuilderOpened) {
            this.updateAudioMix();
        }
        else StartCoroutine("delayedUpdateMusicMix", 5f);
        

    }

    bool shouldEnforceMusic()
    {
        return this.gamePaused || this.trackBuilderOpened;
    }

    void updateAudioMix()
    {
        bool value = this.shouldEnforceMusic();
        // A transition starts only when the enforced state flips, and restarting it cancels one
        // already running.
        if(value != musicEnforced) {
            musicEnforced = value;
            StopCoroutine("transitionMusic");
            StartCoroutine("transitionMusic");
        }

        // While music is enforced, zoom changes are stored but not applied; the transition back
        // out uses the zoomLevel current at that moment as its target.
        if (!this.musicEnforced)
            this.setAudioVolumes(this.zoomLevel);
    }
    private IEnumerator delayedUpdateMusicMix(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        this.updateAudioMix();
    }

    IEnumerator transitionMusic()
    {
        float startVolume = this.currentVolume;
        float endVolume = this.zoomLevel;
        if(this.musicEnforced) {
            endVolume = 1;
        }
        const float durationSeconds = 5f;
        float t = 0;
        while(t < 1) {
            // Unscaled time keeps the fade moving while the game is paused; t goes from 0 to 1
            // over five seconds, about 0.0033 per frame at 60 fps.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / durationSeconds);
            this.setAudioVolumes(Mathfx.Hermite(startVolume, endVolume, t));
            yield return null;
        }
    }

    void setAudioVolumes(float zoomLevel)
    {
        this.currentVolume = zoomLevel;
        MRtpcManager.SetRtpc("zoomLevel", zoomLevel);
        // The curves and ride music use the inverted level, so zoomLevel 0.25 evaluates each curve
        // at 0.75 and sets ride music to 0.75; each curve result is clamped to the range 0 to 1.
        float value = 1 - zoomLevel;

        ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = Mathf.Clamp01(this.SfxVolumeOverZoom.Evaluate(value));
        ScriptableSingleton<SoundAssetManager>.Instance.voicesMixerGroup.RuntimeVolume = Mathf.Clamp01(this.VoVolumeOverZoom.Evaluate(value));
        ScriptableSingleton<SoundAssetManager>.Instance.ambianceMixerGroup.RuntimeVolume = Mathf.Clamp01(this.AmbianceVolumeOverZoom.Evaluate(value));
        ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup.RuntimeVolume = value;
        ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.setParameter(zoomLevel);
    }
}
