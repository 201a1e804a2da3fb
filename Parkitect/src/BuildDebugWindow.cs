using UnityEngine;

public abstract class BuildDebugWindow : DebugWindow {
	private int removableMask;

	protected override void Awake() {
		base.Awake();
		removableMask = ( 1 << 9 ) | ( 1 << 14 ) | ( 1 << 16 );
	}

	private void Update() {
		if ( Input.GetMouseButtonUp( 1 ) ) {
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			RaycastHit raycastHit;
			if ( Physics.Raycast( ray, out raycastHit, float.PositiveInfinity, removableMask ) ) {
				GameObject gameObject = raycastHit.collider.gameObject;
				Block block = gameObject.GetComponent<Block>();
				if ( block != null && !block.canBeDestroyed() ) {
					return;
				}
				SerializedMonoBehaviour serializedMonoBehaviour = gameObject.GetComponent<SerializedMonoBehaviour>();
				if ( serializedMonoBehaviour != null ) {
					serializedMonoBehaviour.Kill();
					return;
				}
				Object.Destroy( gameObject );
			}
		}
	}
}
