/*
 * Makes a sick guest vomit, into a trash bin when one was found, otherwise onto the path.
 * onReachNewBlock starts it. The first tick, after walking to the bin if there is one, plays a
 * vomit animation and hooks OnVomit to the guest's vomit animation event. OnVomit spawns particles
 * and either a vomit object or bin trash, lowers nausea and locks the mouth. tick then waits for
 * the vomiting animation to end, unlocks the mouth and switches to roaming.
 */
using UnityEngine;

public class VomitBehaviour : PersonBehaviour, OnReachNewBlockListener
{
    private TrashBin trashBin;
    private bool puked;

    private ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState waitForAnimationEnd;

    void playVomit()
    {
        // Setting puked first makes later ticks skip straight to waiting on the animation.
        puked = true;

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        // The violent variant, with its long sound and a thought, is used only when Range(0, 15)
        // yields 0; sounds play only for visible persons.
        if (RandomGenerator.Range(0, 15) == 0)
        {
            ExecuteOnMainThread.add<ActionAnimatorPlay>()
                .set(person.animator, Guest.animationVomitViolent);
            if(person.isVisible)
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.barfLong, person.cachedTransform.linkedTransform, false);

            person.think(new Thought(I18N.GetString("Bleuuuurghhhh..."), Thought.Emotion.SICK));
        }
        else
        {
            ExecuteOnMainThread.add<ActionAnimatorPlay>()
                .set(person.animator, Guest.animationVomit);
            if (person.isVisible)
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.barf, person.cachedTransform.linkedTransform, false);
        }

        // Reset nausea parameter
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>()
            .set(person.animator, Person.animationParamNausea, 0f);

        // The wait completes once the animator is neither in nor moving to a state tagged as
        // vomiting, and tick polls it.
        waitForAnimationEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState>();

        waitForAnimationEnd.set(person.animator, Person.animationLayerIndexBase, Guest.animationTagVomitting, 0.5f);

        ((Guest) person).OnVomitAnimationEvent += OnVomit;
    }

    #region Behaviour stuff

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        puked = false;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        if (!puked) // still have to puke? 
        {
            if (trashBin == null) // try to go to trash bin
            {
                playVomit(); 
            } else
            {
                if (!person.walkedToOnCurrentBlock(trashBin.cachedTransform.position, 0.4f))
                    return;

                playVomit();
            }
        }
        // This also runs in the tick that called playVomit, where the fresh wait usually has no
        // result yet, so roaming begins only after the animation.
        if (waitForAnimationEnd != null && !waitForAnimationEnd.hasResult) return;
        ExecuteOnMainThread.returnActionInstance(waitForAnimationEnd);
        waitForAnimationEnd = null;

        person.unlockMouth();
        person.changeToRoamingBehaviour();
    }

    private void OnVomit()
    {
        // A current block is needed because the vomit object's height is read from it below.
        if (person.currentBlock == null) return;
        
        if(person.isVisible)
            ScriptableSingleton<SoundAssetManager>.Instance.personVomit.playFlat(person.transform);

        var particleInstance = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.vomitParticlesGO,
            person.head.position, person.cachedTransform.rotation);
        // Parenting to the head makes the particles follow the head as it moves.
        particleInstance.transform.parent = person.head.transform;

        // Vomiting on the path
        if (trashBin == null)
        {
            var randomVomitStonePrefab = ScriptableSingleton<AssetManager>.Instance.vomit[Random.Range(0,
                ScriptableSingleton<AssetManager>.Instance.vomit.Length)];

            var vomit = SerializedMonoBehaviour.Instantiate(randomVomitStonePrefab);

            var loc = person.cachedTransform.position;
            loc.y = person.currentBlock.getTopSideY(loc);
            // The vomit object rests on the block's top surface 0.3 ahead of the person, with a
            // random roll.
            vomit.transform.position = loc + person.cachedTransform.forward * 0.3f;
            vomit.transform.Rotate(0f, 0f, Random.Range(0, 360));

            vomit.Initialize();
        }
        else // Vomiting into the trash bin
        {
            trashBin.addTrash(ScriptableSingleton<AssetManager>.Instance.vomit[0]);
        }

        // sicknessScale maps Nausea 0.66 to 0 and 1 to 1. With Nausea 0.83 and Hunger 0.5: scale
        // 0.5, amount = 0.9 × 0.7 × 0.4 = 0.252, so Nausea drops to 0.578, Hunger rises 0.126 and
        // Happiness falls 0.063.
        float sicknessScale = (person.Nausea - 0.66f) / (1f - 0.66f);
        float amount = (person.Hunger * 0.2f + 0.8f) * (sicknessScale * 0.6f + 0.4f) * 0.4f;
        person.Nausea -= amount;
        person.Hunger += amount / 2f;
        person.Happiness -= amount / 4f;

        // The barfing mouth stays until tick or onChangeAwayFromThisBehaviour unlocks it.
        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.BARFING);
    }

    public override bool canPoseArms()
    {
        return false;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        person.unlockMouth();

        ((Guest)person).OnVomitAnimationEvent -= OnVomit;

        // Clearing the bin means a later activation vomits on the path unless onReachNewBlock
        // finds a new empty bin.
        trashBin = null;
    }

    #endregion

    #region OnReachNewBlockListener implements
    public void onReachNewBlock(Person person)
    {
        // Only sick guests inside the park trigger this, with a 0.75 chance per block, and only on
        // a path holding an empty trash bin; otherwise they carry on.
        if (person.Nausea > Person.nauseaThresholdIsSick && RandomGenerator.value < 0.75f && ((Guest) person).visitingState == Guest.VisitingState.IN_PARK)
        {
            var path = person.currentBlock as Path;
            if (path == null) return;
            trashBin = path.getEmptyTrashBin();

            if (trashBin == null) return;

            // Vomit
            person.instantlyChangeBehaviour<VomitBehaviour>();
        }
    }

    #endregion

    public override bool canUseBakedAnimations()
    {
        return false;
    }

    public override string getDescription()
    {
        return I18N.GetString("Puking");
    }
}
