/*
 * Sends an employee to the shop of a ManShopJob. The tree walks to within 0.1 of the shop's centre
 * and turns to the shop's rotation. When the tree finishes, the job is reported done to the job
 * agency and the person switches to selling products.
 */
using UnityEngine;
using UnityEngine.Events;

public class ManShopBehaviour : ExecuteJobBehaviour
{
	public ManShopBehaviour()
	{
	}

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("shopPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("shopPosition", 0.1f, false),
			new RotateToQuaternionAction("rotation")
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		Shop shop = (this.job as ManShopJob).shop;
		this.dataContext.set("shopPosition", shop.centerPosition);
		// The last tree step turns the employee to this shop rotation.
		this.dataContext.set("rotation", shop.transform.rotation);
	}

	protected override void onFinished()
	{
		this.gameController.park.jobAgency.onJobFinished(this.job);
		// Zeroing the walk-based animation speed stops the walking animation before selling
		// starts.
		this.person.setAnimationSpeedFromWalkingSpeed(0f);
		this.person.instantlyChangeBehaviour<SellProductsBehaviour>();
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
		this.gameController.cameraController.panTo((this.job as ManShopJob).shop.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for {0}", new object[]
		{
			(this.job as ManShopJob).shop.getCustomizedColorizedName()
		});
	}
}
