/// <summary>
/// Lets the person decide on a long term plan (go on a ride, get food, take a break, ...). When the person changes to
/// another behaviour because of it, the node keeps running so the rest of this tree does nothing more this tick.
/// </summary>
public class TriggerLongTermPlanAction : BehaviourTree.Node
{
    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Person person = dataContext.person;
        // Keep the behaviour from before the call so a switch made by triggerLongTermPlan shows up
        // as a changed reference.
        PersonBehaviour behaviour = person.currentBehaviour;

        person.triggerLongTermPlan();

        if (person.currentBehaviour != behaviour)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        return BehaviourTree.Node.Result.SUCCESS;
    }
}
