/*
 * Drives a janitor sweeping trash off their current path tile, as a state machine advanced by
 * tick. NONE picks and reserves a trash item, and WALK_TO_TRASH walks up to it and starts the
 * sweep animation. IS_SWEEPING counts down the cleaning time and removes the trash, and
 * WAIT_FOR_SWEEP_END waits for the animator before going back to NONE for the next item. It falls
 * back to RoamingBehaviour once the person is off a path or no trash is left. It also rates dirty
 * paths for janitors and switches them into sweeping when they step onto one.
 */
using UnityEngine;

public class SweepPathBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private enum State
    {
        NONE,
        WALK_TO_TRASH,
        IS_SWEEPING,
        WAIT_FOR_SWEEP_END
    }

    private SweepPathBehaviour.State currentState;
    /// <summary>
    /// The facing saved before turning toward the trash; it is restored once sweeping is done so
    /// the janitor resumes the way they were heading.
    /// </summary>
    private Quaternion prevRotation;

    private Trash trash;
    private float remainingCleaningTime;

    private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForSweepEnd;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);
        // Starting from NONE makes the next tick pick a trash item. The broom-down handler added
        // below is removed again in onChangeAwayFromThisBehaviour, so subscribing and
        // unsubscribing stay paired.
        this.currentState = SweepPathBehaviour.State.NONE;
        (this.person as Janitor).OnBroomDownAnimationEvent += this.onBroomDownEvent;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // Releases the reservation when the sweep is cut short before the trash was removed.
        if (this.trash != null)
        {
            this.trash.reservedForCleaning = false;
            this.trash = null;
        }

        (this.person as Janitor).OnBroomDownAnimationEvent -= this.onBroomDownEvent;

        // Animator changes are queued through ExecuteOnMainThread. These reset the sweeping flag
        // and set the tool-carrying flag back on.
        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Janitor.animationParamIsSweepingPath, false);
        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Person.animationParamIsCarryingToolInRightHand, true);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        // Every state needs a path under the person; anywhere else the behaviour gives up and
        // roams.
        Path path = this.person.currentBlock as Path;
        if (path == null)
        {
            this.person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        if (this.currentState == State.NONE)
        {
            this.trash = null;
            // A path that is not dirty, or a dirty one that yields no trash for cleaning, ends
            // sweeping here.
            if (path.isDirty())
            {
                this.trash = path.getTrashForCleaning();
            }
            if (this.trash == null)
            {
                this.person.instantlyChangeBehaviour<RoamingBehaviour>();
                return;
            }

            this.trash.reservedForCleaning = true;
            this.prevRotation = this.person.cachedTransform.rotation;
            this.currentState = State.WALK_TO_TRASH;
        }
        else if (this.currentState == State.WALK_TO_TRASH)
        {
            if (this.trash == null)
            {
                this.currentState = State.NONE;
                return;
            }
            else if (!this.person.walkedToOnCurrentBlock(this.trash.cachedTransform.position, 0.35f))
            {
                return;
            }

            this.currentState = State.IS_SWEEPING;
            this.person.setAnimationSpeedFromWalkingSpeed(0);

            var diffToTrash = this.trash.cachedTransform.position - this.person.cachedTransform.position;
            // The height difference is zeroed so the janitor turns only around the vertical axis
            // and doesn't tilt toward trash lying at a different height.
            diffToTrash.y = 0;
            this.person.cachedTransform.forward = diffToTrash.normalized;

            Janitor janitor = this.person as Janitor;
            if (janitor != null)
            {
                ExecuteOnMainThread.add<ActionAnimatorPlay>().set(this.person.animator, Janitor.animationSweepPath);
                janitor.enableBroom();
                ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Person.animationParamIsCarryingToolInRightHand, false);
                ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Janitor.animationParamIsSweepingPath, true);
                // Cleaning time shrinks linearly with experience: 9 seconds at level 0, 9 × 2/3 =
                // 6 at 0.5, and 9 × 1/3 = 3 at full experience.
                this.remainingCleaningTime = 9f * Mathf.Lerp(1, 1 / 3f, janitor.getNormalizedExperienceLevel());
            }
        }
        else if (this.currentState == State.IS_SWEEPING)
        {
            if (this.remainingCleaningTime > 0)
            {
                this.remainingCleaningTime -= deltaTime;
                return;
            }

            if (path.removeTrash(this.trash))
            {
                ExecuteOnMainThread.add<ActionItemAnimatedKill>().set(this.trash);
                this.trash = null;
            }

            var janitor = this.person as Janitor;
            if (janitor != null)
            {
                janitor.raiseFootpathsSwept();
            }

            ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Janitor.animationParamIsSweepingPath, false);
            ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(this.person.animator, Person.animationParamIsCarryingToolInRightHand, true);

            // Waits until the animator's base layer is neither in nor transitioning to the sweep
            // state, so the next trash isn't started in the middle of the animation.
            this.waitForSweepEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
            this.waitForSweepEnd.set(this.person.animator, Person.animationLayerIndexBase, Janitor.animationSweepPath, 0.5f);

            this.person.cachedTransform.rotation = this.prevRotation;

            this.currentState = State.WAIT_FOR_SWEEP_END;
        }
        else if (this.currentState == State.WAIT_FOR_SWEEP_END)
        {
            if (!this.waitForSweepEnd.hasResult)
            {
                return;
            }

            ExecuteOnMainThread.returnActionInstance(this.waitForSweepEnd);
            this.waitForSweepEnd = null;

            // Back in NONE, the next tick picks further trash on the same path or switches to
            // roaming.
            this.currentState = State.NONE;
        }
    }

    void onBroomDownEvent()
    {
        // The trash wiggle and the sweep sound play only while the janitor is visible.
        if (this.person.isVisible)
        {
            if (this.trash != null)
            {
                this.trash.wiggle();
            }

            ScriptableSingleton<SoundAssetManager>.Instance.janitorSweeping.playFlat(this.person.transform);
        }
    }

    public float calculateInterest(Block block, Person person)
    {
        Janitor janitor = person as Janitor;
        // Janitors without the sweep task, or too tired to work, rate every block 0; otherwise
        // only dirty paths score 1.
        if (!janitor.taskSweepPaths || janitor.isTooTiredToWork())
        {
            return 0;
        }

        if (block is Path && (block as Path).isDirty())
        {
            return 1f;
        }

        return 0;
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        return false;
    }

    public void onReachNewBlock(Person person)
    {
        if (person.currentBlock is Path && (person as Janitor).taskSweepPaths)
        {
            Path path = (Path)person.currentBlock;
            if (path.isDirty())
            {
                person.instantlyChangeBehaviour<SweepPathBehaviour>();
            }
        }
    }

    public override bool canUseBakedAnimations()
    {
        return false;
    }

    public override string getDescription()
    {
        return I18N.GetString("Sweeping dirty path");
    }
}
