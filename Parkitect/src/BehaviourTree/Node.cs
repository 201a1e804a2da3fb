namespace BehaviourTree
{
    /// <summary>
    /// A node of a person's behaviour tree. A TreeBehaviour initializes its root node when the behaviour starts and then
    /// calls triggerRun on every tick until the root reports SUCCESS or FAILED. Composite nodes initialize a child right
    /// before they start running it (again), so a node reads what earlier nodes wrote into the DataContext in initialize.
    /// </summary>
    public abstract class Node
    {
        public enum Result
        {
            SUCCESS,
            FAILED,
            RUNNING
        }

        public delegate void OnSuccessHandler();

        /// <summary>
        /// Private, so only triggerRun raises it.
        /// </summary>
        private event OnSuccessHandler OnSuccess;

        /// <summary>
        /// Prepares the node for a new run. Called before the first triggerRun of every run.
        /// </summary>
        public virtual void initialize(DataContext dataContext)
        {
        }

        /// <summary>
        /// Does one tick of the node's work.
        /// </summary>
        protected abstract Result run(float deltaTime, DataContext dataContext);

        /// <summary>
        /// Runs the node for one tick and calls the success handlers once it has succeeded.
        /// </summary>
        public Result triggerRun(float deltaTime, DataContext dataContext)
        {
            Result result = run(deltaTime, dataContext);

            // Handlers fire on every tick that returns SUCCESS. Under Parallel, which reruns
            // finished nodes, they can fire on many ticks.
            if (result == Result.SUCCESS && OnSuccess != null)
            {
                OnSuccess();
            }

            return result;
        }

        /// <summary>
        /// Adds a handler that is called every time this node succeeds.
        /// </summary>
        public Node withSuccessHandler(OnSuccessHandler onSuccessHandler)
        {
            OnSuccess += onSuccessHandler;
            // Returns the node itself, so a handler can be attached inline while building the
            // tree.
            return this;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
