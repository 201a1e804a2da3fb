namespace BehaviourTree
{
    /// <summary>
    /// Runs its nodes one after the other: it fails as soon as one of them fails and succeeds once the last one has
    /// succeeded. When a node succeeds the next one starts in the same tick.
    /// </summary>
    public class Sequence : Node
    {
        /// <summary>
        /// Protected so Loop can restart the sequence and wrap around.
        /// </summary>
        protected Node[] actionSequence;

        protected int currentAction;

        private bool currentActionInitialized;

        public Sequence(params Node[] actionSequence)
        {
            this.actionSequence = actionSequence;
        }

        public override void initialize(DataContext dataContext)
        {
            // Only the index is reset; the first child is initialized when it first runs.
            moveToAction(0);
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            while (currentAction < actionSequence.Length)
            {
                Node.Result result = runCurrentAction(deltaTime, dataContext);
                if (result != Node.Result.SUCCESS)
                {
                    // FAILED ends the sequence; RUNNING resumes the same child next tick.
                    return result;
                }

                moveToAction(currentAction + 1);
            }

            // An empty sequence succeeds at once. A finished sequence keeps returning SUCCESS
            // until it is initialized again.
            return Node.Result.SUCCESS;
        }

        /// <summary>
        /// Runs the current node for one tick, initializing it first if it is just starting.
        /// </summary>
        protected Node.Result runCurrentAction(float deltaTime, DataContext dataContext)
        {
            // currentAction must be below Length here; run and Loop ensure that before calling.
            Node node = actionSequence[currentAction];
            if (!currentActionInitialized)
            {
                node.initialize(dataContext);
                currentActionInitialized = true;
            }

            return node.triggerRun(deltaTime, dataContext);
        }

        /// <summary>
        /// Makes the node at index the current one; it is initialized when it runs next.
        /// </summary>
        protected void moveToAction(int index)
        {
            // Moving to Length is allowed and marks the sequence as done.
            currentAction = index;
            currentActionInitialized = false;
        }

        public override string ToString()
        {
            if (currentAction >= actionSequence.Length)
            {
                return base.ToString() + "(done)";
            }

            return base.ToString() + "(" + (currentAction + 1) + "/" + actionSequence.Length + ": " + actionSequence[currentAction] + ")";
        }
    }
}
