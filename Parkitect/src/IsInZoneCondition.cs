/*
 * Succeeds while the centre of the person's current block lies inside the zone from the data
 * context. It fails when the person is on no block or the zone is missing.
 */
using UnityEngine;
using BehaviourTree;

public class IsInZoneCondition : BehaviourTree.Node
{
	Person person;
	private string inZone;
	private Zone targetZone;
	
	public IsInZoneCondition(string inZone) : base()
	{
		this.inZone = inZone;
	}
	
	public override void initialize(DataContext dataContext)
	{
		base.initialize(dataContext);
		person = dataContext.person;
		// The zone is read once per initialize, so a later change to that key has no effect until
		// the node starts again.
		targetZone = dataContext.get<Zone>(inZone);
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (person.currentBlock == null || targetZone == null) {
			return Node.Result.FAILED;
		}
		
		if (targetZone.contains(person.currentBlock.centerPosition)) {
			return Node.Result.SUCCESS;
		}
		
		return Node.Result.FAILED;
	}
}
