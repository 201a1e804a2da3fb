/*
 * On right mouse release, raycasts from the cursor against paths, shops and flat rides and removes
 * what it hits. Blocks that refuse destruction are left alone, serialized objects are killed, and
 * anything else is destroyed.
 */
using UnityEngine;

public abstract class BuildDebugWindow : DebugWindow {
	private int removableMask;

	protected override void Awake() {
		base.Awake();
		removableMask = ( 1 << LayerMasks.ID_PATHS ) | ( 1 << LayerMasks.ID_SHOPS ) | ( 1 << LayerMasks.ID_FLAT_RIDES );
	}

	private void Update() {
		if ( Input.GetMouseButtonUp( 1 ) ) {
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			RaycastHit raycastHit;
			if ( Physics.Raycast( ray, out raycastHit, float.PositiveInfinity, removableMask ) ) {
				GameObject gameObject = raycastHit.collider.gameObject;
				Block block = gameObject.GetComponent<Block>();
				// A block that reports it cannot be destroyed stops the removal entirely.
				if ( block != null && !block.canBeDestroyed() ) {
					return;
				}
				SerializedMonoBehaviour serializedMonoBehaviour = gameObject.GetComponent<SerializedMonoBehaviour>();
				if ( serializedMonoBehaviour != null ) {
					serializedMonoBehaviour.Kill();
					return;
				}
				// Objects without a SerializedMonoBehaviour are removed with a plain Destroy.
				Object.Destroy( gameObject );
			}
		}
	}
}
