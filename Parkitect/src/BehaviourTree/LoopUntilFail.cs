namespace BehaviourTree
{
    /// <summary>
    /// Repeats its nodes until one of them fails, which ends the loop successfully.
    /// </summary>
    public class LoopUntilFail : Loop
    {
        public LoopUntilFail(params Node[] actionSequence) : base(actionSequence)
        {
        }

        protected override Node.Result getLoopResult(Node.Result currentNodeResult)
        {
            if (currentNodeResult == Node.Result.FAILED)
            {
                // Failure is the normal way out, so this loop never reports FAILED.
                return Node.Result.SUCCESS;
            }

            return Node.Result.RUNNING;
        }
    }
}
