namespace BehaviourTree
{
    /// <summary>
    /// Runs its nodes one after the other over and over. After each finished node getLoopResult decides whether the
    /// loop goes on (RUNNING) or ends with the result it returns; by default the loop ends when a node fails.
    /// At most one round of nodes runs per tick, so nodes that all finish at once cannot keep the tick from ending.
    /// </summary>
    public class Loop : Sequence
    {
        public Loop(params Node[] actionSequence) : base(actionSequence)
        {
        }

        protected override Node.Result run(float deltaTime, DataContext dataContext)
        {
            // An empty loop ends at once instead of looping over nothing.
            if (actionSequence.Length == 0)
            {
                return Node.Result.SUCCESS;
            }

            // The bound is Length + 1 node runs per tick: with 3 nodes up to 4 runs, so the node
            // the tick started on can start once more.
            for (int i = 0; i <= actionSequence.Length; i++)
            {
                Node.Result nodeResult = runCurrentAction(deltaTime, dataContext);
                if (nodeResult == Node.Result.RUNNING)
                {
                    return Node.Result.RUNNING;
                }

                Node.Result loopResult = getLoopResult(nodeResult);
                if (loopResult != Node.Result.RUNNING)
                {
                    return loopResult;
                }

                // Wraps to the first node after the last. moveToAction resets the initialized
                // flag, so every node is initialized again on each round.
                moveToAction((currentAction + 1) % actionSequence.Length);
            }

            // Reaching the cap ends the tick; the next tick carries on from the current node.
            return Node.Result.RUNNING;
        }

        /// <summary>
        /// The loop's result after the current node finished with currentNodeResult; RUNNING continues the loop.
        /// </summary>
        protected virtual Node.Result getLoopResult(Node.Result currentNodeResult)
        {
            if (currentNodeResult == Node.Result.FAILED)
            {
                return Node.Result.FAILED;
            }

            return Node.Result.RUNNING;
        }
    }
}
