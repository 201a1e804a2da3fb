using UnityEngine;
using BehaviourTree;

public class FallingAction : BehaviourTree.Node
{
	Person person;

	public FallingAction()
	{}

	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;
	}
	
	/// <summary>
	/// Keeps running while fall() returns true and succeeds on the first tick it returns false.
	/// </summary>
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (person.fall())
		{
			return Result.RUNNING;
		}

		return Result.SUCCESS;
	}
}
