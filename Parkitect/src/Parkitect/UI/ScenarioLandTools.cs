/*
 * Land-ownership painting tool for the scenario editor. OnEnable creates a terrain selection tool
 * and a highlight of FOR_SALE patches, and OnDisable destroys both. Each selected rectangle
 * applies one ownership state to every patch the park allows to change. A left click applies the
 * state picked through the four toggle callbacks, and any other button applies NONE. Both the
 * local for-sale highlight and the park's support-rights highlight are updated patch by patch,
 * then rendered once per selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class ScenarioLandTools : MonoBehaviour {

	[SerializeField]
	private TerrainSelectionTool selectionToolGO;

	[SerializeField]
	private Material highlightMaterial;

	[SerializeField]
	private Toggle noneToggle;

	[SerializeField]
	private Toggle forSaleToggle;

	[SerializeField]
	private Toggle ownedToggle;
	
	/// <summary>
	/// A copy of highlightMaterial, so the color set in OnEnable does not change the shared asset.
	/// </summary>
	private Material highlightMaterialInstance;

	private TerrainAreaHighlight availableLandHighlight;

	private TerrainSelectionTool selectionTool;

	/// <summary>
	/// Starts as OWNED, matching ownedToggle being switched on in OnEnable.
	/// </summary>
	LandPatch.OwnershipState applyOwnerShipState = LandPatch.OwnershipState.OWNED;

	void OnEnable()
	{
		ownedToggle.isOn = true;

		highlightMaterialInstance = Instantiate (highlightMaterial);
		highlightMaterialInstance.color = new Color(0.2f,0.2f,1,0.5f);

		selectionTool = Instantiate(selectionToolGO);
		selectionTool.OnSelected += onTerrainSelected;
		selectionTool.interactable = true;

		availableLandHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
		availableLandHighlight.setMaterial(highlightMaterialInstance);

		drawAvailableLand();
	}

	void OnDisable()
	{
		// While the game quits, the two instances are not destroyed here.
		if (GameController.Instance.isQuittingGame)
			return;

		Destroy (availableLandHighlight.gameObject);
		Destroy (selectionTool.gameObject);
	}
	
	void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ)
	{
		// Mouse button 0 paints the chosen state, and any other button resets patches to NONE.
		LandPatch.OwnershipState state = mouseButton == 0 ? applyOwnerShipState : LandPatch.OwnershipState.NONE;

		// Both bounds are inclusive, so fromX 2 and toX 4 cover three columns.
		for(int x = fromX; x <= toX;x++) {
			for(int z = fromZ; z <= toZ;z++) {
				LandPatch patch = GameController.Instance.park.getTerrain(x, z);
				// Coordinates with no patch are skipped.
				if(patch == null)
					continue;

				// Patches already in the target state, or ones the park refuses to change, are
				// left alone along with their highlights.
				if (patch.Ownership != state && GameController.Instance.park.canChangeOwnershipPatch (patch))
				{
					patch.Ownership = state;

					// Highlight membership follows the new state: the patch is added for FOR_SALE
					// and removed for any other state.
					if (state == LandPatch.OwnershipState.FOR_SALE) {
						availableLandHighlight.addLandPatch(patch);
					}
					else {
						availableLandHighlight.removeLandPatch(patch);
					}


					if (state == LandPatch.OwnershipState.SUPPORT_RIGHTS) {
						GameController.Instance.park.supportRightsLandHighlight.addLandPatch(patch);
					}
					else {
						GameController.Instance.park.supportRightsLandHighlight.removeLandPatch(patch);
					}
				}
			}
		}
		
		// Both highlights are rendered once, after the whole rectangle, instead of per patch.
		availableLandHighlight.render();
		GameController.Instance.park.supportRightsLandHighlight.render ();
	}
	
	void drawAvailableLand()
	{
		// Rebuilds the highlight from scratch across the whole park. It expects getTerrain to
		// return a patch for every in-bounds coordinate.
		availableLandHighlight.clear();
		
		for(int x = 0; x < GameController.Instance.park.xSize;x++) {
			for(int z = 0; z < GameController.Instance.park.zSize;z++) {
				LandPatch patch = GameController.Instance.park.getTerrain(x, z);
				if (patch.Ownership == LandPatch.OwnershipState.FOR_SALE) {
					availableLandHighlight.addLandPatch(patch);
				}
			}
		}	
		
		availableLandHighlight.render();
	}

	/// <summary>
	/// Only the switch-on event changes the state. The switch-off event of the previously chosen
	/// toggle has no effect.
	/// </summary>
	public void onOwnershipNone(bool on){
		if (on)
			applyOwnerShipState = LandPatch.OwnershipState.NONE;
	}

	public void onOwnershipForSale(bool on){
		if (on)
			applyOwnerShipState = LandPatch.OwnershipState.FOR_SALE;
	}

	public void onOwnershipOwned(bool on){
		if (on)
			applyOwnerShipState = LandPatch.OwnershipState.OWNED;
	}

	public void onOwnershipSupport(bool on){
		if (on)
			applyOwnerShipState = LandPatch.OwnershipState.SUPPORT_RIGHTS;
	}
		
}
}
