/*
 * Debug window that spawns guests and switches among three click tools: a lightning strike,
 * toggling vandalism on path attachments, and spawning trash on paths. toggleTool keeps at most
 * one of these tools enabled on the game controller and records it in activeTool. Update runs each
 * frame, and on a mouse press that is not over UI it forwards to the tick of whichever tool is
 * active. Each tick then acts only on a left-button press.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugObjectToolsMenu : DebugWindow
{
	/// <summary>
	/// Strikes lightning at the surface under the cursor and adds a Zapped component when the
	/// object hit is a Person.
	/// </summary>
	private class LightningTool : AbstractMouseTool
	{
		public override bool canEscapeMouseTool()
		{
			return true;
		}

		public override GameController.GameFeature getDisallowedFeatures()
		{
			return GameController.GameFeature.Picking;
		}

		public void tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse();
				if (objectBelowMouse.hitSomething)
				{
					RainController.spawnLightning(objectBelowMouse.hitPosition);
					if (objectBelowMouse.hitObject is Person)
					{
						objectBelowMouse.hitObject.gameObject.AddComponent<Zapped>();
					}
				}
			}
		}
	}

	private class VandalismTool : AbstractMouseTool
	{
		public override bool canEscapeMouseTool()
		{
			return true;
		}

		public override GameController.GameFeature getDisallowedFeatures()
		{
			return GameController.GameFeature.Picking;
		}

		public void tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse<PathAttachment>(0);
				if (objectBelowMouse.hitSomething)
				{
					PathAttachment pathAttachment = objectBelowMouse.hitObject as PathAttachment;
					// Attachments that are not vandalizable are ignored. Others flip state on each
					// click: a vandalized attachment is repaired and an intact one is vandalized.
					if (pathAttachment != null && pathAttachment.isVandalizable())
					{
						if (pathAttachment.hasBeenVandalized)
						{
							pathAttachment.repair();
						}
						else
						{
							pathAttachment.vandalize();
						}
					}
				}
			}
		}
	}

	private class SpawnTrashTool : AbstractMouseTool
	{
		public override bool canEscapeMouseTool()
		{
			return true;
		}

		public override GameController.GameFeature getDisallowedFeatures()
		{
			return GameController.GameFeature.Picking;
		}

		public void tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// The raycast is limited to the PATHS layer mask, so clicks that miss a path do
				// nothing.
				if (Physics.Raycast(ray, out var hitInfo, float.PositiveInfinity, LayerMasks.PATHS))
				{
					Vector3 point = hitInfo.point;
					// The trash appears half a unit above the hit point and is then tossed toward
					// the hit point itself.
					point.y += 0.5f;
					// Every Trash among the item assets is collected again on each click.
					List<Trash> trashPrefabs = new List<Trash>();
					IList<Item> itemObjects = ScriptableSingleton<AssetManager>.Instance.getItemObjects();
					foreach (Item item in itemObjects)
					{
						if (item is Trash)
						{
							trashPrefabs.Add((Trash)item);
						}
					}
					Item chosenTrash = null;
					// The search starts at a random index and wraps around, taking the first
					// non-null entry; with 4 prefabs and a start of 3, it checks 3, 0, 1 and 2.
					int startIndex = UnityEngine.Random.Range(0, trashPrefabs.Count);
					for (int j = 0; j < trashPrefabs.Count; j++)
					{
						int index = (j + startIndex) % trashPrefabs.Count;
						if (trashPrefabs[index] != null)
						{
							chosenTrash = trashPrefabs[index];
							break;
						}
					}
					// The copy is positioned and initialized before toss is called, in that order.
					SerializedMonoBehaviour serializedMonoBehaviour = UnityEngine.Object.Instantiate(chosenTrash);
					serializedMonoBehaviour.transform.position = point;
					serializedMonoBehaviour.Initialize();
					Trash trash = serializedMonoBehaviour as Trash;
					trash.toss(hitInfo.point, false);
				}
			}
		}
	}

	private IMouseTool activeTool;

	private Prefabs spawnWhat = Prefabs.SoftDrinkTrash;

	private LightningTool lightningTool = new LightningTool();

	private VandalismTool vandalismTool = new VandalismTool();

	private SpawnTrashTool spawnTrashTool = new SpawnTrashTool();

	protected override void drawUI()
	{
		if (GUILayout.Button("Spawn Guest"))
		{
			gameController.park.spawnGuest();
		}
		if (GUILayout.Button("Spawn Guest x100"))
		{
			// Spawns all 100 guests within the same draw.
			for (int i = 0; i < 100; i++)
			{
				gameController.park.spawnGuest();
			}
		}
		// The on or off label comes from the controller's active mouse tool, not from activeTool.
		if (GUILayout.Button("Spawn Trash: " + ((!gameController.isActiveMouseTool(spawnTrashTool)) ? "off" : "on")))
		{
			toggleTool(spawnTrashTool);
		}
		if (GUILayout.Button("Spawn Lightning: " + ((!gameController.isActiveMouseTool(lightningTool)) ? "off" : "on")))
		{
			toggleTool(lightningTool);
		}
		if (GUILayout.Button("Vandalism Toggle: " + ((!gameController.isActiveMouseTool(vandalismTool)) ? "off" : "on")))
		{
			toggleTool(vandalismTool);
		}
	}

	/// <summary>
	/// If the tool is active, it is removed and activeTool is cleared. Otherwise the previous tool
	/// is removed first so that only one debug tool stays enabled, and then the new tool is enabled
	/// and recorded.
	/// </summary>
	private void toggleTool(IMouseTool tool)
	{
		if (gameController.isActiveMouseTool(tool))
		{
			gameController.removeMouseTool(tool);
			activeTool = null;
		}
		else
		{
			gameController.removeMouseTool(activeTool);
			gameController.enableMouseTool(tool);
			activeTool = tool;
		}
	}

	private void Update()
	{
		// Checks both buttons, but each tick reacts only to the left button.
		if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !UIUtility.isMouseOverUIElement())
		{
			if (gameController.isActiveMouseTool(lightningTool))
			{
				lightningTool.tick();
			}
			else if (gameController.isActiveMouseTool(vandalismTool))
			{
				vandalismTool.tick();
			}
			else if (gameController.isActiveMouseTool(spawnTrashTool))
			{
				spawnTrashTool.tick();
			}
		}
	}

	public override string getName()
	{
		return "Object Tools";
	}
}
