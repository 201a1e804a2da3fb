/*
 * A behaviour-tree node that cleans a shop a little each tick until the shop reports clean, and
 * fails if the context holds no shop.
 */
using UnityEngine;
using BehaviourTree;

class CleanShopAction : BehaviourTree.Node {
	private float currentCleanDuration;
	private const float fullCleanDuration = 60f;

	private string inShop;

	private Person person;
	private Shop shop;

	private Vector3? inShopPosition;
	
	public CleanShopAction(string inShop)
	{
		this.inShop = inShop;
	}
	
	public override void initialize(DataContext dataContext)
	{
		base.initialize(dataContext);
		shop = dataContext.get<Shop>(inShop);
		person = dataContext.person;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (shop == null) {
			return Node.Result.FAILED;
		}
		
		// The step size scales with experience. At level 0 it is deltaTime/60; at level 1 it is
		// deltaTime/30, so the same total amount takes half the time.
		shop.clean(deltaTime * 1f / (fullCleanDuration * Mathf.Lerp(1f, 0.5f, (person as Employee).getNormalizedExperienceLevel())));

		if (!shop.isClean()) {
			return Node.Result.RUNNING;
		}
		
		// The scrubbing event is raised only when a Janitor finishes a Toilet.
		var janitor = person as Janitor;
		if (janitor != null && shop is Toilet) {
			janitor.raiseToiletsScrubbed();
		}
		
		return Node.Result.SUCCESS;
	}
}
