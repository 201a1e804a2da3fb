using System.Collections.Generic;

/// <summary>
/// Takes the top element of a stack in the data context and stores it under outValue; fails when the stack is empty.
/// </summary>
public class PopFromStackAction<T> : BehaviourTree.Node
{
    private string inStack;

    private string outValue;

    public PopFromStackAction(string inStack, string outValue)
    {
        this.inStack = inStack;
        this.outValue = outValue;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Stack<T> stack = dataContext.get<Stack<T>>(inStack);
        // A missing stack counts as empty; on failure outValue keeps its previous value.
        if (stack == null || stack.Count <= 0)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        dataContext.set(outValue, stack.Pop());
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
