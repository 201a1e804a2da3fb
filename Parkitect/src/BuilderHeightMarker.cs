/*
 * Follows an attached transform and shows how far it sits above or below the terrain: a text
 * label, a projected dot, a vertical line, and optionally a tile square at that height. Everything
 * is hidden until the marker moves at least half a height step from the surface, unless
 * alwaysShowHeight is set. Each frame the height is rounded to heightChangeDelta, and a tick sound
 * plays in the direction of any change.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuilderHeightMarker : MonoBehaviour {
  public Transform attachedTo { private get; set; }

  public GameObject markerSquare;

  public CaldavoEvent tickAddSound;
  public CaldavoEvent tickSubtractSound;

  public float heightChangeDelta;

  public bool showHeightLine = true;
  public bool showHeightPlane = false;

  public bool alwaysShowHeight = false;

  private Projector dotProjector;

  private UIWorldSpaceText worldSpaceText;
  private HeightLineDrawer heightLineDrawer;
  
  private float previousHeight;

  private void Awake() {
    dotProjector = GetComponentInChildren<Projector>();
    dotProjector.farClipPlane = 17f; // at the max build height -> 16 + extra as a margin
    // The negative near plane makes the projector volume reach the same distance on both sides of
    // the marker.
    dotProjector.nearClipPlane = -dotProjector.farClipPlane;
    dotProjector.enabled = false;

    // The text object is instantiated without a parent, so OnDestroy destroys it explicitly. The
    // line drawer is parented to this object and goes with it.
    worldSpaceText = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWorldSpaceTextGO);
    worldSpaceText.text.color = Color.white;
    worldSpaceText.gameObject.SetActive(false);

    heightLineDrawer = Instantiate((ScriptableSingleton<UIAssetManager>.Instance.heightLineDrawerGO));
    heightLineDrawer.transform.parent = transform;
    heightLineDrawer.gameObject.SetActive(false);

    markerSquare.gameObject.SetActive(false);
  }

  private void OnDisable() {
    if (GameController.Instance.isQuittingGame) {
      return;
    }
    worldSpaceText.gameObject.SetActive(false);
  }

  private void Update() {
    if (attachedTo != null) {
      transform.position = attachedTo.position;
    }
    
    LandPatch terrain = GameController.Instance.park.getTerrain(transform.position);
    Vector3 terrainPos = transform.position;
    if (terrain != null) {
      // With no terrain at this spot, terrainPos stays equal to the position, so the distance is 0
      // and the markers show only with alwaysShowHeight.
      terrainPos = terrain.getPoint(transform.position);
    }

    float perpendicularDistance = (transform.position - terrainPos).magnitude;

    // Example: with heightChangeDelta 0.25, the markers appear once the marker is 0.125 or more
    // from the surface point.
    bool show = alwaysShowHeight || perpendicularDistance >= heightChangeDelta / 2f;

    dotProjector.enabled = showHeightLine && show ;
    worldSpaceText.gameObject.SetActive(show);
    heightLineDrawer.gameObject.SetActive(showHeightLine && show);
    markerSquare.gameObject.SetActive(showHeightPlane && show);

    // height display
    float roundedHeight = MathUtility.roundToNearest(this.transform.position.y, heightChangeDelta);
    // previousHeight starts at 0, so the first frame at a rounded height other than 0 also plays a
    // tick.
    if (roundedHeight != previousHeight) {
      if (roundedHeight > previousHeight) {
        tickAddSound.play2D();
      }
      else {
        tickSubtractSound.play2D();
      }
    }

    if (show) {
      // "0.###" prints at most three decimals and drops trailing zeros.
      worldSpaceText.text.text = roundedHeight.ToString("0.###");
      worldSpaceText.rectTransform.position = terrainPos;
      worldSpaceText.rectTransform.ForceUpdateRectTransforms();

      if (showHeightLine) {
        // Sign flips the line upward when the marker is below the terrain, so the line always runs
        // from the marker to the surface.
        heightLineDrawer.setPoints(transform.position,
          transform.position + (Vector3.down * perpendicularDistance * Mathf.Sign(transform.position.y - terrainPos.y)));
      }

      if (showHeightPlane) {
        // Snaps to the tile under the marker at the marker's own height, then moves half a tile in
        // x and z to the tile's centre.
        markerSquare.transform.position = transform.position.RoundToTileAtGivenHeight() + new Vector3(0.5f, 0f, 0.5f);
      }
    }

    previousHeight = roundedHeight;
  }

  private void OnDestroy() {
    if (GameController.Instance.isQuittingGame) {
      return;
    }
    Destroy(worldSpaceText.gameObject);
  }
}
