/*
 * Plays a simulator ride. An Animator raises the platform, then the code eases five blend
 * parameters along randomly chosen moves for the selected movie's duration, brings them back to
 * zero and lowers the platform. Moves come from a RandomState seeded in onStartRide with the movie
 * name's hash code. The state stays RAISING until the animator is in or moving to the twist tree,
 * then RUNNING while moves are eased with Hermite, then LOWERING until the animator reaches idle,
 * which lets guests out. A turbine spins up unless lowering and spins down while lowering. The
 * current movie scales the excitement, intensity and nausea ratings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MotionSimulator : FlatRide
{
    public CaldavoEvent moveSound;
    public CaldavoEvent moveUpSound;
    public CaldavoEvent moveDownSound;

    /// <summary>
    /// Animator parameter and state IDs are hashed once and shared by every instance.
    /// </summary>
    [NonSerialized]
    public static readonly int animationParamTiltSide = Animator.StringToHash("TiltSide");
    [NonSerialized]
    public static readonly int animationParamTiltForward = Animator.StringToHash("TiltForward");
    [NonSerialized]
    public static readonly int animationParamTranslateSide = Animator.StringToHash("TranslateSide");
    [NonSerialized]
    public static readonly int animationParamTranslateForward = Animator.StringToHash("TranslateForward");
    [NonSerialized]
    public static readonly int animationParamTwist = Animator.StringToHash("Twist");

    [NonSerialized]
    public static readonly int animationTriggerRaise = Animator.StringToHash("Raise");
    [NonSerialized]
    public static readonly int animationTriggerLower = Animator.StringToHash("Lower");

    /// <summary>
    /// Full-path state hashes, checked on layer 0 through IsInOrTransitioningToState.
    /// </summary>
    [NonSerialized]
    public static readonly int animationTwisting = Animator.StringToHash("Base Layer.Twist Tree");
    [NonSerialized]
    public static readonly int animationLowering = Animator.StringToHash("Base Layer.Lowering");
    [NonSerialized]
    public static readonly int animationIdle = Animator.StringToHash("Base Layer.Idle");

    public Transform turbine;

    [Serializable]
    public class Movie
    {
        public string name;

        /// <summary>
        /// Compared with the summed lengths of finished moves.
        /// </summary>
        public int duration = 60;

        public float minMovementDuration = 1f;
        public float maxMovementDuration = 3f;

        [Range(0, 1)]
        public float movementRangeTiltSide = 1f;
        [Range(0, 1)]
        public float movementRangeTiltForward = 1f;
        [Range(0, 1)]
        public float movementRangeTranslateSide = 1f;
        [Range(0, 1)]
        public float movementRangeTranslateForward = 1f;
        [Range(0, 1)]
        public float movementRangeTwist = 1f;

        [Range(0, 1)]
        public float excitementMultiplicator = 1f;
        [Range(0, 1)]
        public float intensityMultiplicator = 1f;
        [Range(0, 1)]
        public float nauseaMultiplicator = 1f;
    }

    private Animator animator;

    public Movie[] movies;
    /// <summary>
    /// Refreshed only in Awake and onStartRide, so setMovie takes effect at the next start.
    /// </summary>
    private Movie currentMovie;

    /// <summary>
    /// Spin rate from 0 to 1; at 1 the turbine turns 360 degrees per second.
    /// </summary>
    private float turbineSpeed;

    private enum State
    {
        RAISING,
        RUNNING,
        LOWERING
    }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float tiltSideFrom;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float tiltForwardFrom;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float translateSideFrom;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float translateForwardFrom;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float twistFrom;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float tiltSideTo;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float tiltForwardTo;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float translateSideTo;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float translateForwardTo;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float twistTo;

    /// <summary>
    /// Fraction of the current move. Starting at 1 makes the first RUNNING tick pick a move at
    /// once.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float progress;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float patternDuration;
    /// <summary>
    /// Sum of the lengths of moves already finished.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float movieDuration;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RandomState randomGenerator;

    /// <summary>
    /// Saved in every context, blueprints included, unlike the run state.
    /// </summary>
    [Serialized]
    private int selectedMovieIndex;

    protected override void Awake()
    {
        base.Awake();

        this.animator = GetComponent<Animator>();

        this.currentMovie = getCurrentMovie();
        this.approximateRideDuration = this.currentMovie.duration;
    }

    public override void Initialize()
    {
        base.Initialize();

#pragma warning disable CS0612
        // A ride loaded while not lowering is put back into its raised animation.
        if (this.isDeserialized && this.currentState != State.LOWERING)
        {
            this.animator.SetTrigger(animationTriggerRaise);
        }
#pragma warning restore CS0612

        // Creates a generator when none was loaded.
        if (randomGenerator == null)
        {
            randomGenerator = new RandomState();
        }
    }

    public override void onStartRide()
    {
        base.onStartRide();
        this.currentState = State.RAISING;
        this.animator.SetTrigger(animationTriggerRaise);

        this.progress = 1f;
        this.movieDuration = 0;

        this.currentMovie = getCurrentMovie();
        this.approximateRideDuration = this.currentMovie.duration;

        randomGenerator.setSeed(currentMovie.name.GetHashCode());

        this.moveUpSound.playFlat(transform);
        triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        // Spin-down and turbine rotation run before the station check, so the turbine keeps
        // slowing even when inactive. It goes from 1 to 0 in 5 seconds; spin-up takes 10.
        if (currentState == State.LOWERING && this.turbineSpeed > 0f)
        {
            this.turbineSpeed = Mathf.Clamp01(this.turbineSpeed - Time.deltaTime / 5);
        }
        this.turbine.Rotate(0f, 0f, this.turbineSpeed * 360 * Time.deltaTime);

        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // While broken, moves and spin-up pause, but the turbine still turns at its current speed.
        if (this.isBroken()) 
        {
            return;
        }

        if (this.currentState != State.LOWERING && this.turbineSpeed < 1f)
        {
            this.turbineSpeed = Mathf.Clamp01(this.turbineSpeed + Time.deltaTime / 10);
        }

        if (this.currentState == State.RAISING)
        {
            if (this.animator.IsInOrTransitioningToState(0, animationTwisting))
            {
                this.currentState = State.RUNNING;
            }
        }
        else if (this.currentState == State.RUNNING)
        {
            if (this.progress < 1f)
            {
                // Example: a 2-second move advances progress by 0.5 per second.
                this.progress += Time.deltaTime * 1f / patternDuration;

                this.animator.SetFloat(animationParamTiltSide, Mathfx.Hermite(tiltSideFrom, tiltSideTo, this.progress));
                this.animator.SetFloat(animationParamTiltForward, Mathfx.Hermite(tiltForwardFrom, tiltForwardTo, this.progress));
                this.animator.SetFloat(animationParamTranslateSide, Mathfx.Hermite(translateSideFrom, translateSideTo, this.progress));
                this.animator.SetFloat(animationParamTranslateForward, Mathfx.Hermite(translateForwardFrom, translateForwardTo, this.progress));
                this.animator.SetFloat(animationParamTwist, Mathfx.Hermite(twistFrom, twistTo, this.progress));
            }
            else
            {
                // Reached only after a move has finished. Once the total has passed the duration,
                // the final 3-second move to zero has already run, so the platform lowers.
                if (movieDuration > this.currentMovie.duration)
                {
                    this.currentState = State.LOWERING;
                    this.triggerDecelerateSound();
                    this.moveDownSound.playFlat(transform);
                    this.animator.SetTrigger(animationTriggerLower);
                }
                else
                {
                    // Adds the length of the move that just ended. Example: with duration 60, a
                    // total of 61.2 sends the next move back to zero.
                    this.movieDuration += patternDuration;

                    // Each move starts where the last one ended, so the parameters never jump.
                    this.tiltSideFrom = this.tiltSideTo;
                    this.tiltForwardFrom = this.tiltForwardTo;
                    this.translateSideFrom = this.translateSideTo;
                    this.translateForwardFrom = this.translateForwardTo;
                    this.twistFrom = this.twistTo;

                    this.progress = 0f;

                    if (movieDuration > this.currentMovie.duration)
                    {
                        this.tiltSideTo = 0f;
                        this.tiltForwardTo = 0f;
                        this.translateSideTo = 0f;
                        this.translateForwardTo = 0f;
                        this.twistTo = 0f;

                        patternDuration = 3f;
                    }
                    else
                    {
                        this.tiltSideTo = randomGenerator.getNext(-this.currentMovie.movementRangeTiltSide, this.currentMovie.movementRangeTiltSide);
                        this.tiltForwardTo = randomGenerator.getNext(-this.currentMovie.movementRangeTiltForward, this.currentMovie.movementRangeTiltForward);
                        this.translateSideTo = randomGenerator.getNext(-this.currentMovie.movementRangeTranslateSide, this.currentMovie.movementRangeTranslateSide);
                        this.translateForwardTo = randomGenerator.getNext(-this.currentMovie.movementRangeTranslateForward, this.currentMovie.movementRangeTranslateForward);
                        this.twistTo = randomGenerator.getNext(-this.currentMovie.movementRangeTwist, this.currentMovie.movementRangeTwist);

                        patternDuration = randomGenerator.getNext(this.currentMovie.minMovementDuration, this.currentMovie.maxMovementDuration);

                        moveSound.playFlat(transform);
                    }
                }
            }
        }
    }

    public Movie getCurrentMovie()
    {
        // Any out-of-range index falls back to the first movie, so movies must not be empty.
        if (this.selectedMovieIndex < 0 || this.selectedMovieIndex >= this.movies.Length)
        {
            return this.movies[0];
        }
        return this.movies[this.selectedMovieIndex];
    }

    public void setMovie(int movieIndex)
    {
        this.selectedMovieIndex = movieIndex;
    }

    public override List<RectTransform> getSettingsUIPanels()
    {
        List<RectTransform> result = base.getSettingsUIPanels();
        result.Add(Instantiate(ScriptableSingleton<UIAssetManager>.Instance.motionSimulatorSettingsPanelGO));
        return result;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool result = this.currentState == State.LOWERING
             && this.animator.IsInOrTransitioningToState(0, animationIdle);
        return result;
    }

    public override float getExcitementRating()
    {
        float result = base.getExcitementRating();
        // The multiplicators lie between 0 and 1, so they can only lower a rating; 0.5 halves it.
        if (this.currentMovie != null)
        {
            result *= this.currentMovie.excitementMultiplicator;
        }
        return result;
    }

    public override float getIntensityRating()
    {
        float result = base.getIntensityRating();
        if (this.currentMovie != null)
        {
            result *= this.currentMovie.intensityMultiplicator;
        }
        return result;
    }

    public override float getNauseaRating()
    {
        float result = base.getNauseaRating();
        if (this.currentMovie != null)
        {
            result *= this.currentMovie.nauseaMultiplicator;
        }
        return result;
    }
}
