using UnityEngine;

public class TerrainTraversalBehaviour : TreeBehaviour
{
    /// <summary>
    /// The timer is serialized and is reset in onChangeToThisBehaviour only when not restored from
    /// a save, so a loaded game keeps counting from where it was.
    /// </summary>
    [SerializeField]
    private float lostTimer = 0;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FallingAction(),
            new BehaviourTree.Loop(
                new DecideNextWalkToTerrainPositionAction("position"),
                new WalkToPositionAction("position", true)
            )
        );
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);

        if (!isDeserialized)
        {
            this.lostTimer = 0;
        }

        this.person.onMoved();
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        this.lostTimer += deltaTime;
        if (this.lostTimer > 180f)
        {
            this.person.think(new Thought(I18N.GetString("I'm lost!"), Thought.Emotion.SAD, this.gameController.park));
            this.lostTimer = 0;
        }
    }

    protected override void onFailed()
    {
        base.onFailed();

        // After base switches to roaming, the reached-new-block listeners run so a listener can
        // pick a more specific behaviour for the block the person is on.
        person.triggerOnReachedNewBlockListeners();
    }

    public override bool canBeInterrupted()
    {
        return true;
    }

    public override string getDescription()
    {
        return I18N.GetString("Wandering around");
    }
}
