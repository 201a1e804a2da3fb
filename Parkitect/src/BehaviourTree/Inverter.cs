/*
 * Wraps one node and swaps its finished result, passing initialization straight through so the
 * wrapped node starts each run fresh whenever the inverter itself is initialized.
 */
namespace BehaviourTree
{
    /// <summary>
    /// Reports the opposite of its node: SUCCESS when the node failed, FAILED when it succeeded.
    /// </summary>
    public class Inverter : Node
    {
        private readonly Node node;

        public Inverter(Node node)
        {
            this.node = node;
        }

        public override void initialize(DataContext dataContext)
        {
            // The wrapped node is initialized only here, never by run.
            node.initialize(dataContext);
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            Node.Result result = node.triggerRun(deltaTime, dataContext);
            if (result == Node.Result.SUCCESS)
            {
                return Node.Result.FAILED;
            }

            if (result == Node.Result.FAILED)
            {
                return Node.Result.SUCCESS;
            }

            // RUNNING passes through unchanged, so the inverter keeps ticking its node until that
            // node finishes.
            return Node.Result.RUNNING;
        }

        public override string ToString()
        {
            return base.ToString() + "(" + node + ")";
        }
    }
}
