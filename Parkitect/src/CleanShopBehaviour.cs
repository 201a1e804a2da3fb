/*
 * Sends an employee to the shop held by a CleanShopJob and cleans it. The tree paths to the shop's
 * centre, walks to within 0.1 of it and runs the clean action on the shop stored in the data
 * context. When the tree finishes, the job is reported done to the park's job agency, animation
 * speed is zeroed and the person switches to roaming.
 */
using UnityEngine;
using UnityEngine.Events;

public class CleanShopBehaviour : ExecuteJobBehaviour
{
	private Shop shop;

	public CleanShopBehaviour()
	{
	}

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("shopPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("shopPosition", 0.1f, false),
			new CleanShopAction("shop")
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		// The job is cast to CleanShopJob, and its shop is kept in a field so the status button
		// and description can reach it later.
		this.shop = (this.job as CleanShopJob).shop;
		this.dataContext.set("shop", this.shop);
		this.dataContext.set("shopPosition", this.shop.centerPosition);
	}

	protected override void onFinished()
	{
		this.gameController.park.jobAgency.onJobFinished(this.job);
		this.person.setAnimationSpeedFromWalkingSpeed(0f);
		this.person.instantlyChangeBehaviour<RoamingBehaviour>();
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityAction(this.panToShop))
		};
		return status;
	}

	private void panToShop()
	{
		this.gameController.cameraController.panTo(this.shop.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Cleaning {0}", new object[]
		{
			this.shop.getCustomizedColorizedName()
		});
	}
}
