/*
 * Runs a building that takes in resource deliveries and passes trash bags on, linked to the park's
 * deliveries buildings through a transport system connector. Initialize spawns the connector and a
 * deliveries pad as children, adds the depot to the park's trash bag receivers and sets up its
 * warning pips; onKill undoes those steps. Each update re-checks, at most once per second, whether
 * any deliveries building reaches the connector and whether any shop is linked, so only one
 * warning pip is active at a time. The shop connection callbacks keep connectedShops free of
 * duplicates, and that list drives the no-shops pip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;

public class Depot : UtilityBuilding, ITrashBagReceiver, IUpdateEvent, IEventedObject
{
	public TransportSystemConnector transportSystemConnector { get; private set; }

	[Serialized] public DeliveriesPad deliveriesPlatform { get; private set; }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int cratesDelivered { get; private set; }

	public Vector3 transportSystemConnectorLocalPosition;
	public GameObject transportSystemConnectorPiece;
	
	/// <summary>
	/// The single entrance tile from spawnPlatformTiles, handed out by getTrashDumpBlock.
	/// </summary>
	private Block buildingBlock;
	
	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	private InfoPip noTransportSystemConnectionInfoPip;

	private InfoPip noShopsConnectedInfoPip;

	/// <summary>
	/// Filled only through onShopConnectionAdded and onShopConnectionRemoved; an empty list raises
	/// the no-shops pip.
	/// </summary>
	private List<ProductShop> connectedShops = new List<ProductShop>();

	public override void Initialize()
	{
		base.Initialize();

		this.transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
		this.transportSystemConnector.transform.parent = this.transform;
		this.transportSystemConnector.transform.localPosition = transportSystemConnectorLocalPosition;
		// A preview depot gets a preview connector that does not register its block, so placement
		// ghosts leave the grid untouched.
		this.transportSystemConnector.isPreview = this.isPreview;
		this.transportSystemConnector.dontRegisterBlock = this.isPreview;
		this.transportSystemConnector.setCanBeDestroyed(false);

		this.transportSystemConnector.Initialize();

		// An already set pad is reused; otherwise a new one is spawned at tile (1, 0) with preview
		// flags matching the depot.
		if (this.deliveriesPlatform == null)
		{
			this.deliveriesPlatform =
				ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<DeliveriesPad>(Prefabs
					.DeliveriesPadDepot);
			this.deliveriesPlatform.transform.position = getTilePos(1, 0);
			this.deliveriesPlatform.isPreview = this.isPreview;
			this.deliveriesPlatform.dontRegisterBlock = this.isPreview;
			this.deliveriesPlatform.canHaveHandrails = false;
			deliveriesPlatform.setPickupPosition(getTilePos(this.entranceX, this.entranceZ));
			
			this.deliveriesPlatform.Initialize();
		}
		// These settings follow the if so they apply to a reused pad as well as a newly spawned
		// one.
		this.deliveriesPlatform.setCanBeDestroyed(false);
		this.deliveriesPlatform.canHaveHandrails = false;
		this.deliveriesPlatform.transform.parent = this.transform;
		
		deliveriesPlatform.setPickupPosition(getTilePos(this.entranceX, this.entranceZ));

		if (!this.isPreview)
		{
			// Only placed depots join trashBagReceivers and get pips; onKill removes the depot
			// from the list again.
			this.gameController.park.trashBagReceivers.Add(this);

			updatePipState();
		}
	}

	protected override void OnDestroy()
	{
		// The pips are separate objects, so they are destroyed here or they would stay behind
		// after the depot.
		if (this.noTransportSystemConnectionInfoPip != null)
		{
			Destroy(this.noTransportSystemConnectionInfoPip.gameObject);
		}

		if (this.noShopsConnectedInfoPip != null)
		{
			Destroy(this.noShopsConnectedInfoPip.gameObject);
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Starting at Single.MinValue makes the first check always pass, because unscaledTime minus it
	/// is far above 1.
	/// </summary>
	private float lastNotConnectedInfoPipUpdate = Single.MinValue;
	protected override void updatePipState()
	{
		// Throttles the checks to once per second of unscaled time; a call 0.4 s after the last
		// check returns at once, even while the game is paused.
		if (isPreview ||
		    Time.unscaledTime - lastNotConnectedInfoPipUpdate < 1)
			return;
		
		lastNotConnectedInfoPipUpdate = Time.unscaledTime;
		
		//check transport system
		bool hasTransportSystemConnection = false;
		// Any one deliveries building whose connector reaches this depot's connector counts as a
		// connection; the search stops at the first hit.
		for (int i = 0; i < this.gameController.park.deliveriesBuildings.Count; ++i)
		{
			if (ConnectivityMapper.Instance.canReachEmployees(this.gameController.park.deliveriesBuildings[i].transportSystemConnector, this.transportSystemConnector))
			{
				hasTransportSystemConnection = true;
				break;
			}
		}
		if (hasTransportSystemConnection && this.noTransportSystemConnectionInfoPip != null)
		{
			this.noTransportSystemConnectionInfoPip.Kill();
			this.noTransportSystemConnectionInfoPip = null;
		}
		else if (!hasTransportSystemConnection && this.noTransportSystemConnectionInfoPip == null)
		{
			// The missing-transport pip takes priority: any pip that is already showing is killed
			// and replaced, and activeInfoPip is pointed at the new one.
			if (activeInfoPip != null)
				activeInfoPip.Kill();
			activeInfoPip = null;
			
			this.noTransportSystemConnectionInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoConnection);
			activeInfoPip = noTransportSystemConnectionInfoPip;
			this.noTransportSystemConnectionInfoPip.target = this.entrance.transform;
			this.noTransportSystemConnectionInfoPip.OnClicked += new InfoPip.OnClickedHandler(this.onOpenInfoWindow);
		}
		
		// The base pip checks run only while no missing-transport pip is shown.
		if (noTransportSystemConnectionInfoPip == null)
			base.updatePipState();

		// The no-shops pip is only considered when neither the path pip nor the transport pip is
		// up, so it has the lowest priority.
		if (noPathConnectionInfoPip == null && noTransportSystemConnectionInfoPip == null)
		{
			if (connectedShops.Count != 0 && noShopsConnectedInfoPip != null)
			{
				noShopsConnectedInfoPip.Kill();
				noShopsConnectedInfoPip = null;
			}
			else if (connectedShops.Count == 0 && noShopsConnectedInfoPip == null)
			{
				if (activeInfoPip != null)
					activeInfoPip.Kill();
				activeInfoPip = null;
				
				this.noShopsConnectedInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoShopsConnected);
				activeInfoPip = noShopsConnectedInfoPip;
				this.noShopsConnectedInfoPip.target = this.entrance.transform;
				this.noShopsConnectedInfoPip.OnClicked += new InfoPip.OnClickedHandler(this.onOpenInfoWindow);
			}
		}
	}

	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		// Adds the deliveries pad, so the pad is reported together with the building's own
		// objects.
		objectsBelongingToThis.Add(this.deliveriesPlatform);
	}

	public void receiveDelivery(ResourceDelivery delivery)
	{
		// The pad takes the delivery first, then the delivery's job is started and the counter
		// goes up.
		deliveriesPlatform.receiveDelivery(delivery);
		delivery.startDeliveryJob();
		cratesDelivered++;
	}

	protected override void spawnPlatformTiles()
	{
		// Kills and clears any tiles spawned earlier before one FORWARD tile is spawned at the
		// entrance.
		foreach (var tile in platformTiles)
		{
			tile.Kill();
		}
		
		platformTiles.Clear();
		
		buildingBlock = spawnPlatformTile(entranceX, entranceZ, Block.WalkableFlagType.FORWARD);
	}
	
	public void onShopConnectionAdded(ProductShop shop)
	{
		if (!this.connectedShops.Contains(shop))
		{
			this.connectedShops.Add(shop);
		}
	}

	public void onShopConnectionRemoved(ProductShop shop)
	{
		this.connectedShops.Remove(shop);
	}

	public ReadOnlyCollection<ProductShop> getConnectedShops()
	{
		return this.connectedShops.AsReadOnly();
	}

	public void onTrashBagReceived(TrashBag trashBag)
	{
		if (this.gameController.park.deliveriesBuildings.Count > 0)
		{
			// Trash is always passed to the first deliveries building in the list, and it is
			// dropped when the park has none.
			this.gameController.park.deliveriesBuildings[0].receiveTrashBag(trashBag);
		}
	}

	public bool canReceiveTrashBag()
	{
		// Checks reachability from this connector toward each deliveries building's connector and
		// returns true at the first one reached.
		for (int i = 0; i < this.gameController.park.deliveriesBuildings.Count; ++i)
		{
			if (ConnectivityMapper.Instance.canReachEmployees(this.transportSystemConnector, this.gameController.park.deliveriesBuildings[i].transportSystemConnector))
			{
				return true;
			}
		}
		return false;
	}

	public Block getTrashDumpBlock()
	{
		return buildingBlock;
	}

	public override bool isAvailable()
	{
		// The depot can be built only when a deliveries building exists, or in the scenario
		// editor, and the base conditions also hold.
		return (GameController.Instance.park.deliveriesBuildings.Count > 0 || GameController.Instance.isInScenarioEditor) && base.isAvailable();
	}

	public override void onOpenInfoWindow()
	{
		UtilityBuildingInfoWindow depotInfoWindow =
			UIWindowsController.Instance.spawnWindowFromPrefab<UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.depotInfoWindowGO, this);

		depotInfoWindow.setObject(this);
	}
	
	public override string getAdditionalStatsString()
	{
		string txt = I18N.GetString("<b>Crates delivered:</b> {0}", new object[]
		{
			TextUtility.formatNumber(this.cratesDelivered)
		});

		return txt;
	}

	public void eventUpdate()
	{
		this.updatePipState();
	}

	protected override void onKill()
	{
		base.onKill();
		
		// Runs from the end so the loop stays valid if setDepot(null) removes the shop from
		// connectedShops through onShopConnectionRemoved.
		for (int i = connectedShops.Count - 1; i >= 0; i--)
		{
			connectedShops[i].setDepot(null);
		}
		
		transportSystemConnector.Kill();
		this.deliveriesPlatform.Kill();
		this.gameController.park.trashBagReceivers.Remove(this);
	}
}
