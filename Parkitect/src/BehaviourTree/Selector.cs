/*
 * Runs child nodes as a fallback chain, keeping the index of the child in progress across ticks
 * and initializing each child only when it is first reached.
 */
namespace BehaviourTree
{
    /// <summary>
    /// Tries its nodes one after the other until one does not fail: it succeeds with the first node that succeeds and
    /// fails when all of them have failed.
    /// </summary>
    public class Selector : Node
    {
        private readonly Node[] nodes;

        private int currentNode;

        private bool currentNodeInitialized;

        public Selector(params Node[] nodes)
        {
            this.nodes = nodes;
        }

        public override void initialize(DataContext dataContext)
        {
            // Resetting here restarts the chain from the first child; no child is initialized
            // until the chain reaches it.
            currentNode = 0;
            currentNodeInitialized = false;
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            while (currentNode < nodes.Length)
            {
                Node node = nodes[currentNode];
                if (!currentNodeInitialized)
                {
                    node.initialize(dataContext);
                    currentNodeInitialized = true;
                }

                Node.Result result = node.triggerRun(deltaTime, dataContext);
                // RUNNING and SUCCESS both end the tick; on RUNNING the same child, already
                // initialized, continues on the next tick.
                if (result != Node.Result.FAILED)
                {
                    return result;
                }

                // A failed child hands over within the same tick, so several children can fail and
                // the next one start during a single run.
                currentNode++;
                currentNodeInitialized = false;
            }

            return Node.Result.FAILED;
        }

        public override string ToString()
        {
            if (currentNode >= nodes.Length)
            {
                return base.ToString() + "(done)";
            }

            return base.ToString() + "(" + (currentNode + 1) + "/" + nodes.Length + ": " + nodes[currentNode] + ")";
        }
    }
}
