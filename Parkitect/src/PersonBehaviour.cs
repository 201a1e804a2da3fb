using System.Collections.Generic;
using UnityEngine;

/*
 * Behaviours are the subset of the scheduler system.
 * Person logic example:
 *  ___________     ____________________    _____________________
 * |Happiness  | > |Determine Behaviour|->|Perform Control Logic|
 * |Hunger     |   |using Behaviours    |  |described by Behaviours|
 * |Thirst     |    ----------          |  |e.g. pathfinding     |
 * |Nausea     |                            ---------------------- 
 * |Worldsense |
 *  -----------
 * 
 * At some point in the simulation the values will trigger behaviours
 * that are connected with roles (that are attached to the park).
 */
public abstract class PersonBehaviour : SerializedRawObject
{
    protected Person person;
    protected GameController gameController;

    public delegate void OnChangeAwayFromBehaviourHandler();

    private string __referenceName;

    private event OnChangeAwayFromBehaviourHandler OnChangeAwayFromBehaviour;

    public virtual void onInstantiate(Person person)
    {
        // The runtime type name, so getReferenceName reports the concrete subclass rather than
        // PersonBehaviour.
        __referenceName = this.GetType().ToString();
        this.person = person;
        gameController = GameController.Instance;
    }

    /// fromBehaviour can be null, when called e.g. typeof(WalkingBehaviour).OnChangeToThisBehaviour(null)
    public virtual void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // Handlers are kept for one activation only. Clearing here stops handlers added during an
        // earlier activation from firing when this one ends.
        OnChangeAwayFromBehaviour = null;
        Initialize(isDeserialized);
    }

    /// When a new behaviour starts this method called on the current behaviour (at the point of behaviour change)
    public virtual void onChangeAwayFromThisBehaviour()
    {
        // Every change away resets rotation lerping, so overrides must call base.
        person.needsLerpRotation = false;

        // There is no handler unless one was added while this behaviour was current.
        if (OnChangeAwayFromBehaviour == null) return;

        OnChangeAwayFromBehaviour();
    }

    public virtual void tick(float deltaTime)
    {
        // default implementation empty for behaviours without tick execution
    }

    protected virtual void Initialize(bool isDeserialized)
    {
        // default implementation empty for behaviours without initialization
    }

    /// <summary>
    /// Advance once per frame. It yields false until layer 0 has entered the given state and then
    /// left it, then yields true once. If the state is never entered, it never yields true.
    /// </summary>
    public IEnumerable<bool> isAnimationFinished(int animationNameHash)
    {
        // First wait for corresponding animation to play
        while (person.animator.GetCurrentAnimatorStateInfo(0).nameHash != animationNameHash)
        {
            yield return false;
        }

        // Then wait for animation to finish
        while (person.animator.GetCurrentAnimatorStateInfo(0).nameHash == animationNameHash)
        {
            yield return false;
        }

        yield return true;
    }

    public virtual bool canBeInterrupted()
    {
        return false;
    }

    public virtual bool isIdleBehaviour()
    {
        return false;
    }

    public virtual bool canPoseArms()
    {
        return true;
    }


    public virtual bool canUseBakedAnimations()
    {
        return true;
    }

    public virtual float getMinWalkingSpeed()
    {
        // Base speed that subclasses scale. For example, the walk-to-seat and walk-to-exit
        // behaviours use 0.25 * 1.75 = 0.4375.
        return 0.25f;
    }

    public virtual float getTickDelta()
    {
        // Goes from 0.125f for visible characters to 0.25f for not visible characters.
        if (person.isVisible)
            return 1 / 8f;
        return 0.25f;
    }

    public override string getReferenceName()
    {
        return __referenceName;
    }

    public virtual string getDescription()
    {
        return I18N.GetString("Doing something");
    }

    public virtual string getGeneralBehaviourDescription()
    {
        return getDescription();
    }

    public void addOnChangeAwayFromBehaviourHandler(OnChangeAwayFromBehaviourHandler onChangeAwayFromBehaviourHandler)
    {
        // Handlers are accepted only while this behaviour is active. Any added earlier would be
        // cleared by onChangeToThisBehaviour anyway, so they are logged and dropped.
        if (person.currentBehaviour != this)
        {
            Debug.LogError("This behaviour isn't active! Change the persons Behaviour before setting this handler.");
            return;
        }

        OnChangeAwayFromBehaviour += onChangeAwayFromBehaviourHandler;
    }

    public virtual PersonStatus getStatus()
    {
        return new PersonStatus(getDescription());
    }
}
