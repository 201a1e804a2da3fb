/*
 * A clickable campaign map marker for one scenario, whose state is read from CampaignProgress by
 * GUID. It counts as unlocked when its scenario is completed or when any incoming connection
 * starts from a completed marker. It is playable when it is unlocked and the total token count
 * meets requiredTokens. ScenarioConnection.Awake fills its connection lists, so Start, not Awake,
 * decides visibility from them. The dot's material and sparkles follow the scenario's token count,
 * and clicks go to CampaignUIController.
 */
using System;
using UnityEngine;
using Parkitect.UI;
using System.Collections;
using System.Collections.Generic;

public class ScenarioMarker : MonoBehaviour {
	[ScenarioGUIDProperty]
	public string scenarioGUID;
	public int requiredTokens;
	public GameObject dot;
	public GameObject trophy;
	public Sprite[] screenshots;

	/// <summary>
	/// Not serialized: the connections' Awake rebuilds these lists on each load.
	/// </summary>
	[NonSerialized]
	public List<ScenarioConnection> incomingConnections = new List<ScenarioConnection>();

	[NonSerialized]
	public List<ScenarioConnection> outgoingConnections = new List<ScenarioConnection>();

	private Animator animator;
	private GameObject selectionHighlight;
	private bool hovered;
	private GameObject scenarioCompleteSparkles;

	public SavegameFile scenarioFile {
		get;
		private set;
	}

	void Awake () {
		animator = dot.GetComponent<Animator>();

		// Null when no campaign savegame has this GUID.
		scenarioFile = CampaignProgress.getScenarioFile( scenarioGUID );

		if ( !isCompleted() ) {
			if ( trophy != null ) {
				trophy.gameObject.SetActive(false);
			}
		} else {
			setUnlockState( CampaignProgress.Instance.getTokenCount(scenarioGUID) );
		}
	}

	void Start () {
		// Hides locked markers entirely. Unlocked markers without enough tokens show their
		// requirement tooltip.
		gameObject.SetActive(isUnlocked());

		if ( isUnlocked() && !canBePlayed() ) {
			spawnTokenRequirementTooltip();
		}
	}

	void Update () {
		if ( !hovered ) {
			// A click that lands off this marker while it is selected closes the tooltip.
			if ( Input.GetMouseButtonDown( 0 ) && CampaignUIController.Instance.selectedScenarioMarker == this ) {
				CampaignUIController.Instance.hideScenarioMarkerTooltip();
			}
		}
	}

	/// <summary>
	/// 2 or more tokens means fully completed, 1 means completed, and 0 means uncompleted. Sparkles
	/// are hidden first so a lower count removes them; they are created once and then reused.
	/// </summary>
	public void setUnlockState( int tokenCount ) {
		if ( scenarioCompleteSparkles != null ) {
			scenarioCompleteSparkles.gameObject.SetActive( false );
		}

		if ( tokenCount >= 2 ) {
			dot.GetComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.scenarioMarkerFullyCompletedMaterial;

			if( scenarioCompleteSparkles == null ) {
				scenarioCompleteSparkles = GameObject.Instantiate( AssetManager.Instance.scenarioCompleteSparklesGO );
				scenarioCompleteSparkles.transform.parent = transform;
				scenarioCompleteSparkles.transform.localPosition = Vector3.zero;
			}

			scenarioCompleteSparkles.gameObject.SetActive(true);
		} else if ( tokenCount >= 1 ) {
			dot.GetComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.scenarioMarkerCompletedMaterial;
		} else {
			dot.GetComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.scenarioMarkerUncompletedMaterial;
		}
	}

	public void animateUnlock() {
		gameObject.SetActive(true);

		StartCoroutine( unlockAnimation() );
	}

	/// <summary>
	/// Grows from zero scale to full over a quarter second of unscaled time. A playable marker that
	/// needs tokens briefly shows its requirement, hidden two real seconds after the growth ends.
	/// </summary>
	private IEnumerator unlockAnimation () {
		transform.localScale = Vector3.zero;

		TokenRequirementTooltip tokenRequirementTooltip = null;
		if ( requiredTokens > 0 && canBePlayed() ) {
			tokenRequirementTooltip = spawnTokenRequirementTooltip();
		}

		float t = 0;
		while ( t < 1 ) {
			t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 4 );
			transform.localScale = Vector3.one * t;

			yield return null;
		}

		if ( tokenRequirementTooltip != null ) {
			yield return new WaitForSecondsRealtime( 2 );
			tokenRequirementTooltip.hide();
		}
	}

	private TokenRequirementTooltip spawnTokenRequirementTooltip() {
		TokenRequirementTooltip tokenRequirementTooltip = GameObject.Instantiate(UIAssetManager.Instance.tokenRequirementTooltipGO);
		tokenRequirementTooltip.setRequiredTokenCount( requiredTokens, transform.position );
		tokenRequirementTooltip.showInstantly();

		return tokenRequirementTooltip;
	}

	public bool isCompleted() {
		return CampaignProgress.Instance.isScenarioCompleted( scenarioGUID );
	}

	public bool isUnlocked() {
		if ( isCompleted() ) {
			return true;
		}

		foreach ( ScenarioConnection scenarioConnection in incomingConnections ) {
			if ( scenarioConnection.connectsFrom.isCompleted() ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// requiredTokens 10 with 8 tokens earned returns false even when the marker is unlocked.
	/// </summary>
	private bool canBePlayed() {
		if ( requiredTokens > 0 && CampaignProgress.Instance.getTokenCount() < requiredTokens ) {
			return false;
		}

		return isUnlocked();
	}

	private void OnMouseEnter () {
		hovered = true;

		if( canBePlayed() ) {
			animator.SetBool("Hovered", true);
		}
	}

	private void OnMouseExit () {
		hovered = false;

		animator.SetBool("Hovered", false);
	}

	/// <summary>
	/// Ignores clicks that land on a UI element.
	/// </summary>
	private void OnMouseDown () {
		if ( canBePlayed() && !UIUtility.isMouseOverUIElement() ) {
			CampaignUIController.Instance.showScenarioMarkerTooltip(this);
		}
	}

	/// <summary>
	/// Each clicked=true spawns a highlight as a child, and clicked=false destroys the current one.
	/// </summary>
	public void setClickedState( bool clicked ) {
		animator.SetBool( "Clicked", clicked );

		if (clicked) {
			selectionHighlight = GameObject.Instantiate(AssetManager.Instance.selectedScenarioMarkerHighlightGO, transform);
			selectionHighlight.transform.localPosition = Vector3.zero;
		} else if ( selectionHighlight != null ) {
			UnityEngine.GameObject.Destroy(selectionHighlight);
		}
	}
}
