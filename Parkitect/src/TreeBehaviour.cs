/// <summary>
/// Base for behaviours driven by a behaviour tree. The tree and its DataContext are built once when
/// the behaviour is instantiated, and Initialize resets both for each run. tick runs the root node,
/// calling onFinished on SUCCESS and onFailed on FAILED. Both default to switching to
/// RoamingBehaviour and then raise events that callers can subscribe to while the behaviour is
/// active.
/// </summary>
public abstract class TreeBehaviour : PersonBehaviour
{
    protected BehaviourTree.DataContext dataContext;

    public BehaviourTree.Node treeRootNode { get; private set; }

    protected abstract BehaviourTree.Node setupTree();

    public override void onInstantiate(Person person)
    {
        base.onInstantiate(person);

        this.treeRootNode = this.setupTree();
        this.dataContext = new BehaviourTree.DataContext(person, this.gameController);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // Handlers from a previous run are dropped here, which is why the add methods accept
        // handlers only once this behaviour is the person's current one.
        this.OnFinished = null;
        this.OnFailed = null;

        this.dataContext.reset();
        this.treeRootNode.initialize(this.dataContext);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        // Any other result leaves the behaviour running for the next tick.
        var result = this.treeRootNode.triggerRun(deltaTime, this.dataContext);
        if (result == BehaviourTree.Node.Result.SUCCESS)
        {
            this.onFinished();
        }
        else if (result == BehaviourTree.Node.Result.FAILED)
        {
            this.onFailed();
        }
    }

    public void addOnFinishedHandler(OnFinishedHandler onFinishedHandler)
    {
        if (this.person.currentBehaviour != this)
        {
            UnityEngine.Debug.LogError("This behaviour isn't active! Change the persons Behaviour before setting this handler.");
            return;
        }

        this.OnFinished += onFinishedHandler;
    }

    public void addOnFailedHandler(OnFailedHandler onFailedHandler)
    {
        if (this.person.currentBehaviour != this)
        {
            UnityEngine.Debug.LogError("This behaviour isn't active! Change the persons Behaviour before setting this handler.");
            return;
        }

        this.OnFailed += onFailedHandler;
    }

    public delegate void OnFinishedHandler();

    public delegate void OnFailedHandler();

    private event OnFinishedHandler OnFinished;

    private event OnFailedHandler OnFailed;

    protected virtual void onFinished()
    {
        // The next behaviour is started before the handlers run, so a handler that changes
        // behaviour again takes precedence.
        this.startNextBehaviourOnFinished();

        if (this.OnFinished != null)
        {
            this.OnFinished();
        }
    }

    protected virtual void onFailed()
    {
        this.person.instantlyChangeBehaviour<RoamingBehaviour>();

        if (this.OnFailed != null)
        {
            this.OnFailed();
        }
    }

    protected virtual void startNextBehaviourOnFinished()
    {
        this.person.instantlyChangeBehaviour<RoamingBehaviour>();
    }
}
