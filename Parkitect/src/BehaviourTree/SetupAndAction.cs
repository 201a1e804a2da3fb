namespace BehaviourTree
{
    /// <summary>
    /// Runs a setup node and then an action node. When the action fails the setup runs again (e.g. to take the next
    /// candidate from a stack) and the action is retried; it fails once the setup fails and succeeds with the action.
    /// </summary>
    public class SetupAndAction : Node
    {
        private readonly Node setup;

        private readonly Node action;

        private bool isSetUp;

        public SetupAndAction(Node setup, Node action)
        {
            this.setup = setup;
            this.action = action;
        }

        public override void initialize(DataContext dataContext)
        {
            isSetUp = false;
            // The action is not initialized yet; that happens after the setup succeeds, so it sees
            // what the setup stored.
            setup.initialize(dataContext);
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            if (!isSetUp)
            {
                Node.Result setupResult = setup.triggerRun(deltaTime, dataContext);
                if (setupResult != Node.Result.SUCCESS)
                {
                    // A failed setup fails the whole node; a running setup is resumed next tick.
                    return setupResult;
                }

                isSetUp = true;
                // The action starts a fresh run for every successful setup.
                action.initialize(dataContext);
            }

            Node.Result actionResult = action.triggerRun(deltaTime, dataContext);
            if (actionResult == Node.Result.FAILED)
            {
                // try again with what the next setup provides
                isSetUp = false;
                setup.initialize(dataContext);
                // The setup runs again on the next tick, not in this one.
                return Node.Result.RUNNING;
            }

            // SUCCESS ends the node; RUNNING resumes the action next tick.
            return actionResult;
        }

        public override string ToString()
        {
            // Shows whichever of the two nodes is currently being run.
            return base.ToString() + "(" + (isSetUp ? action : setup) + ")";
        }
    }
}
