/*
 * Runs a trash chute that takes trash bags and passes them on to the park's deliveries buildings
 * through a transport system connector. Initialize spawns the connector as a child, and placed
 * chutes join the park's trash bag receivers; onKill kills the connector and leaves the list. Each
 * update re-checks the transport link at most once per second and shows a missing-transport pip,
 * which takes priority over the base pip checks. Unlike the depot, the chute has no deliveries pad
 * and no shop links.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class TrashChute : UtilityBuilding, ITrashBagReceiver, IUpdateEvent, IEventedObject
{
	public TransportSystemConnector transportSystemConnector { get; private set; }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int trashBagsTransported { get; private set; }

	public Vector3 transportSystemConnectorLocalPosition;
	public GameObject transportSystemConnectorPiece;
	
	/// <summary>
	/// The single walkable entrance tile, returned by getTrashDumpBlock as the place where trash
	/// bags are dropped.
	/// </summary>
	private UtilityBuildingPlatform buildingBlock;
	
	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	private InfoPip noTransportSystemConnectionInfoPip;

	public override void Initialize()
	{
		base.Initialize();

		this.transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
		this.transportSystemConnector.transform.parent = this.transform;
		this.transportSystemConnector.transform.localPosition = transportSystemConnectorLocalPosition;
		this.transportSystemConnector.isPreview = this.isPreview;
		// Preview chutes keep their connector from registering a block, and they skip the receiver
		// list and the pips below.
		this.transportSystemConnector.dontRegisterBlock = this.isPreview;
		this.transportSystemConnector.setCanBeDestroyed(false);
		
		this.transportSystemConnector.Initialize();
		
		if (!this.isPreview)
		{
			this.gameController.park.trashBagReceivers.Add(this);
			
			updatePipState();
		}
	}

	protected override void OnDestroy()
	{
		if (this.noTransportSystemConnectionInfoPip != null)
		{
			Destroy(this.noTransportSystemConnectionInfoPip.gameObject);
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Starts at Single.MinValue so the first check always passes the one-second throttle.
	/// </summary>
	private float lastNotConnectedInfoPipUpdate = Single.MinValue;
	protected override void updatePipState()
	{
		if (isPreview ||
		    Time.unscaledTime - lastNotConnectedInfoPipUpdate < 1)
			return;
		
		lastNotConnectedInfoPipUpdate = Time.unscaledTime;
		
		//check transport system
		bool hasTransportSystemConnection = false;
		// The chute counts as connected when any deliveries building's connector reaches this one;
		// the search stops at the first match.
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
			// A missing transport link replaces the path pip; the pip targets the chute's own
			// transform rather than its entrance.
			if (noPathConnectionInfoPip != null)
				noPathConnectionInfoPip.Kill();
			noPathConnectionInfoPip = null;
			
			this.noTransportSystemConnectionInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoConnection);
			this.noTransportSystemConnectionInfoPip.target = this.transform;
			this.noTransportSystemConnectionInfoPip.OnClicked += new InfoPip.OnClickedHandler(this.onOpenInfoWindow);
		}
		
		// Base pip checks run only while the chute has transport.
		if (noTransportSystemConnectionInfoPip == null)
			base.updatePipState();
	}
	
	protected override void spawnPlatformTiles()
	{
		// Kills and clears old tiles, then spawns one walkable tile at the entrance.
		foreach (var tile in platformTiles)
		{
			tile.Kill();
		}
		
		platformTiles.Clear();
		
		buildingBlock = spawnPlatformTile(entranceX, entranceZ, Block.WalkableFlagType.WALKABLE);
	}

	public void onTrashBagReceived(TrashBag trashBag)
	{
		// The bag is counted even when no deliveries building exists to take it; otherwise it goes
		// to the first deliveries building in the list.
		trashBagsTransported++;
		if (this.gameController.park.deliveriesBuildings.Count > 0)
		{
			this.gameController.park.deliveriesBuildings[0].receiveTrashBag(trashBag);
		} 
	}

	public bool canReceiveTrashBag()
	{
		// Returns true as soon as this connector reaches any deliveries building's connector, and
		// false when there are none.
		for (int i = 0; i < this.gameController.park.deliveriesBuildings.Count; ++i)
		{
			if (ConnectivityMapper.Instance.canReachEmployees(this.transportSystemConnector,
				    this.gameController.park.deliveriesBuildings[i].transportSystemConnector))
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
		// The chute can be built only when a deliveries building exists, or in the scenario
		// editor, and the base conditions also hold.
		return (GameController.Instance.park.deliveriesBuildings.Count > 0 ||
		       GameController.Instance.isInScenarioEditor) && base.isAvailable();
	}

	public override void onOpenInfoWindow()
	{
		UtilityBuildingInfoWindow trashChuteInfoWindow =
			UIWindowsController.Instance.spawnWindowFromPrefab<UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trashChuteInfoWindowGO, this);

		trashChuteInfoWindow.setObject(this);
	}

	public void eventUpdate()
	{
		// Runs the pip check on every update; updatePipState's throttle limits the actual work to
		// once per second.
		this.updatePipState();
	}
	
	public override string getAdditionalStatsString()
	{
		string txt = I18N.GetString("<b>Trash bags transported:</b> {0}", new object[]
		{
			TextUtility.formatNumber(this.trashBagsTransported)
		});

		return txt;
	}

	protected override void onKill()
	{
		base.onKill();
		
		this.transportSystemConnector.Kill();
		this.gameController.park.trashBagReceivers.Remove(this);
	}
}
