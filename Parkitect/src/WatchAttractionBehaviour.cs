using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WatchAttractionBehaviour : TreeBehaviour
{
    public Attraction attraction;
    public Vector3 watchedPosition;
    public TrackSegment4 watchedTrackSegment;

    protected override BehaviourTree.Node setupTree()
    {
        // Setting inPosition only after walking and turning gates the cheer in
        // onCarEntersWatchedTrackSegment.
        return new BehaviourTree.Sequence(
            new WalkToPositionAction("tilePosition", 0.1f, false),
            new RotateToQuaternionAction("rotation"),
            new SetDataContextValueAction("inPosition", true),
            new WatchAttractionAction("watchedPosition")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        // The behaviour fails at once without an attraction or when the guest isn't on a path.
        if (attraction == null || path == null)
        {
            onFailed();
            return;
        }

        Vector3 tilePosition = person.currentBlock.centerPosition;

        // Starting at a random side spreads guests out. The spot is 0.35 from the centre towards
        // the first side that is neither connected nor has an attachment, shifted randomly by up
        // to 0.35 along that side.
        int initialSide = RandomGenerator.Range(0, 4);
        bool freeSideFound = false;
        for (int i = 0; i < 4; i++)
        {
            int side = (i + initialSide) % 4;
            if (!path.hasAttachmentOnSide(side) && !path.isConnectedOnSide(side))
            {
                tilePosition = person.currentBlock.centerPosition + Block.attachmentDirections[side] * 0.35f +
                               Block.attachmentDirections[(side + 1) % 4] * RandomGenerator.Range(-0.35f, 0.35f);
                freeSideFound = true;
                break;
            }
        }

        // if there is no free side just take a corner
        if (!freeSideFound)
        {
            // With no free side, the spot is the corner 0.35 towards both initialSide and the next
            // side.
            tilePosition = person.currentBlock.centerPosition + Block.attachmentDirections[initialSide] * 0.35f +
                           Block.attachmentDirections[(initialSide + 1) % 4] * 0.35f;
        }

        dataContext.set("tilePosition", tilePosition);

        Vector3 targetDirection = watchedPosition - tilePosition;
        targetDirection.y = 0;
        dataContext.set("rotation", Quaternion.LookRotation(targetDirection));

        dataContext.set("watchedPosition", watchedPosition);

        if (watchedTrackSegment != null)
        {
            watchedTrackSegment.OnCarEnters += onCarEntersWatchedTrackSegment;
        }

        //~2 mins cooldown 
        person.setCooldownOn(Person.COOLDOWN_WATCH_ATTRACTION, 120);
    }

    private void onCarEntersWatchedTrackSegment(Train train, int carIndex)
    {
        // #374: Person spams Animation after being thrown off the last attraction 
        // Sometimes a person is "stuck" watching an attraction.
        // onCarEntersWatchedTrackSegment is an event and not a recurring call, so this may get missed.
        // This secondary check attempts to prevent the person cheering on the last car of a train
        // while not in position.
        if (!person.isVisible || carIndex != 0 || RandomGenerator.Range(0, 6) != 0 || !dataContext.get<bool>("inPosition"))
            return;

        person.animator.Play(Person.animationCheer);
        person.voiceContainer.cheer.playFlat(person.transform);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        // Removing a handler that was never added does nothing, so this also holds when Initialize
        // failed before subscribing.
        if (watchedTrackSegment != null)
        {
            watchedTrackSegment.OnCarEnters -= onCarEntersWatchedTrackSegment;
        }

        if (attraction != null)
        {
            person.experienceLog.addExperience(new WatchedAttractionExperience(person.cachedTransform.position, attraction));
        }

        // #218 - Person jerks body when changing behaviour
        // Just fading out the animation at where it is not the best.
        // Particularly we're fading out the "HeadVertical" and ""HeadHorizontal" animation curves.
        // They're dependent on the global tick of the game. (They are only evaluated via Update())
        //
        // Jerk causes:
        // - the Animator.Update() is invoked after the _tick method. This sets the root, head  position and rotation
        // before to the values the animator would write for this animation.
        // In the next tick our Mathfx.Hermite(0, 1, x) call may (probably) return a value that is not 0.
        // This means that the last value of the head animation is applied to the model, but only
        // for 1/12th second (that's our tick times at the moment).
        // This also causes our Z rotation to "overshoot", that's where the jerk comes from
        //
        // To fix this we just delay the weight interpolation to the animator-update via ExecuteOnMainThread
        ExecuteOnMainThread.add(stopTracking);
    }

    private void stopTracking()
    {
        // Fading is skipped when the head layer is already off.
        if (person.animator != null && person.animator.GetLayerWeight(Person.animationHeadLayerIndex) != 0f)
            person.StartCoroutine(stopTrackingAnim());
    }

    private IEnumerator stopTrackingAnim()
    {
        float t = 0f;
        while (t < 1f)
        {
            // At 2 per second the fade-out takes half a second.
            t = Mathf.Clamp01(t + (Time.deltaTime * 2f));
            person.animator.SetLayerWeight(Person.animationHeadLayerIndex, Mathfx.Hermite(1f, 0f, t));
            yield return null;
        }
        // The head parameters are cleared only after the layer weight has reached 0.
        person.animator.SetFloat(Person.animationParamHeadVertical, 0);
        person.animator.SetFloat(Person.animationParamHeadHorizontal, 0);
    }

    protected override void startNextBehaviourOnFinished()
    {
        // The guest goes on the ride only if they can head for it and a roll passes its interest.
        // Otherwise an unopened attraction gets a thought before the default next behaviour.
        if (attraction != null && // someone went to watch this attraction
            ((Guest)person).canHeadFor(attraction, out float waitDuration, out Queue waitingLine, out bool hasHigherQueuePriority) &&
            RandomGenerator.value < attraction.gaugeInterest(person))
        {
            person.startLongTermPlan(new GoOnAttractionPlan(person, attraction, false));
        }
        else
        {
            if (attraction != null && !attraction.isOpened())
            {
                person.think(new Thought(I18N.GetString("I can't wait until {0} is opened!", attraction.getCustomizedColorizedName()), Thought.Emotion.HAPPY, attraction));
            }
            
            base.startNextBehaviourOnFinished();
        }
    }

    public override string getDescription()
    {
        if (attraction == null)
            return base.getDescription();

        if (attraction.isBeingEdited)
            return I18N.GetString("Watching the construction of {0}", attraction.getCustomizedColorizedName());

        return I18N.GetString("Watching {0}", attraction.getCustomizedColorizedName());
    }
}
