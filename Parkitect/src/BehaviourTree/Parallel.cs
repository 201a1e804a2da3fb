/*
 * Ticks a fixed set of child nodes side by side and reduces their per-tick results to one result
 * through a fail policy and a succeed policy. initialize resets every child together, after which
 * each run calls triggerRun on all children, counts failures and successes, and checks the
 * policies in a fixed order.
 */
using System.Text;

namespace BehaviourTree
{
    /// <summary>
    /// Runs all its nodes on every tick, also those that have already finished (conditions are checked again each
    /// tick). The fail and succeed policies decide, from the results of the tick, when the whole node is done.
    /// </summary>
    public class Parallel : Node
    {
        public enum Fail
        {
            IfOneNodeFails,
            IfAllNodesFail
        }

        public enum Succeed
        {
            IfOneNodeSucceeds,
            IfAllNodesSucceed
        }

        private readonly Fail failPolicy;

        private readonly Succeed succeedPolicy;

        private readonly Node[] nodes;

        public Parallel(Fail failPolicy, Succeed succeedPolicy, params Node[] nodes)
        {
            this.failPolicy = failPolicy;
            this.succeedPolicy = succeedPolicy;
            this.nodes = nodes;
        }

        public override void initialize(DataContext dataContext)
        {
            // Every child is initialized at once, since all of them run from the first tick.
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].initialize(dataContext);
            }
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            int failedCount = 0;
            int succeededCount = 0;

            // No child is skipped after finishing, so a child that reported SUCCESS is ticked
            // again and its success handlers fire again.
            for (int i = 0; i < nodes.Length; i++)
            {
                Node.Result result = nodes[i].triggerRun(deltaTime, dataContext);
                if (result == Node.Result.FAILED)
                {
                    failedCount++;
                }
                else if (result == Node.Result.SUCCESS)
                {
                    succeededCount++;
                }
            }

            // The fail check comes first, so with IfOneNodeFails and IfOneNodeSucceeds a tick in
            // which one child fails and another succeeds gives FAILED.
            if (failPolicy == Fail.IfOneNodeFails && failedCount > 0)
            {
                return Node.Result.FAILED;
            }

            if (succeedPolicy == Succeed.IfOneNodeSucceeds && succeededCount > 0)
            {
                return Node.Result.SUCCESS;
            }

            // With no children both counts equal nodes.Length, so an IfAllNodesFail policy reports
            // FAILED on the first tick, and otherwise IfAllNodesSucceed reports SUCCESS.
            if (failPolicy == Fail.IfAllNodesFail && failedCount == nodes.Length)
            {
                return Node.Result.FAILED;
            }

            if (succeedPolicy == Succeed.IfAllNodesSucceed && succeededCount == nodes.Length)
            {
                return Node.Result.SUCCESS;
            }

            return Node.Result.RUNNING;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(base.ToString()).Append("(");
            for (int i = 0; i < nodes.Length; i++)
            {
                if (i > 0)
                {
                    text.Append(", ");
                }

                text.Append(nodes[i]);
            }

            return text.Append(")").ToString();
        }
    }
}
