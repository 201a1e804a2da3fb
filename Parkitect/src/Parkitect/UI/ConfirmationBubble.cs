/*
 * Small pop-up that asks the user to confirm, placed beside a UI element. launch instantiates the
 * prefab, and Awake at once parents it to the UI root and registers close with EscapeHierarchy so
 * Escape dismisses it. Closing happens by Escape, cancel, confirm, or a mouse click outside its
 * rect. Each path goes through close(bool): this unregisters the escape handler, swaps the open
 * animation for a closing one that destroys the object, and raises OnClosed with whether focus was
 * lost.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
	public class ConfirmationBubble : MonoBehaviour
	{
		public delegate void OnConfirmedHandler();

		public delegate void OnClosedHandler(bool lostFocus);

		public RectTransform arrow;

		public bool closeWhenFocusIsLost = true;

		public RectTransform rectTransform
		{
			get;
			private set;
		}

		public event OnConfirmedHandler OnConfirmed;

		public event OnClosedHandler OnClosed;

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			rectTransform.SetParent(UIWindowsController.Instance.transform, false);
			rectTransform.SetAsLastSibling();
			EscapeHierarchy.Instance.push(close);
		}

		private void Start()
		{
			StartCoroutine(animateOpen());
		}

		private void Update()
		{
			// Any left or right click outside the bubble's rect closes it with lostFocus true,
			// unless closeWhenFocusIsLost is off.
			if (closeWhenFocusIsLost && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
			{
				close(true);
			}
		}

		public void close()
		{
			close(false);
		}

		private void close(bool lostFocus)
		{
			EscapeHierarchy.Instance.remove(close);
			// Stops animateOpen, if it is still running, so the two animations don't both write
			// the scale.
			StopAllCoroutines();
			StartCoroutine(animateClose());
			if (this.OnClosed != null)
			{
				this.OnClosed(lostFocus);
			}
		}

		public void cancel()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D();
			close();
		}

		public void confirm()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D();
			// OnConfirmed runs before close, so its handlers run before OnClosed fires.
			if (this.OnConfirmed != null)
			{
				this.OnConfirmed();
			}
			close();
		}

		private IEnumerator animateOpen()
		{
			Vector3 scale = rectTransform.localScale;
			float t = 0f;
			while (t < 1f)
			{
				// Speed 6 per second makes the open take about 1/6 s, using unscaled time so it
				// also plays while the game is paused.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6f);
				scale.y = Mathfx.Berp(0f, 1f, t);
				rectTransform.localScale = scale;
				yield return null;
			}
			rectTransform.localScale = Vector3.one;
		}

		private IEnumerator animateClose()
		{
			Vector3 scale = rectTransform.localScale;
			float t = 0f;
			while (t < 1f)
			{
				// Closing runs at 20 per second, about 0.05 s, then destroys the bubble.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 20f);
				scale.y = 1f - t;
				rectTransform.localScale = scale;
				yield return null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public void positionTo(RectTransform positionedToTransform)
		{
			Vector3[] corners = new Vector3[4];
			positionedToTransform.GetWorldCorners(corners);
			// Midpoint between the bottom-left and top-right corners; the offset of half the width
			// places the bubble just past the target's right edge.
			Vector3 center = corners[0] + (corners[2] - corners[0]) / 2f;
			float width = corners[2].x - corners[0].x;
			positionTo(center, Vector3.right * width / 2f);
		}

		public void positionTo(Vector3 position)
		{
			positionTo(position, Vector3.right * 20f);
		}

		public void positionTo(Vector3 position, Vector3 offset)
		{
			// Half the bubble's width plus the arrow's width, so the arrow, not the bubble's
			// centre, touches the point. For example, a 200-wide bubble with a 20-wide arrow
			// shifts 120.
			float horizontalShift = rectTransform.rect.width / 2f + arrow.rect.width;
			Vector3 targetPosition = position;
			targetPosition += offset;
			targetPosition.x += horizontalShift;
			rectTransform.position = targetPosition;
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			// If the right-hand placement runs past the screen's right edge, the bubble is
			// mirrored to the left and the arrow is flipped and anchored to the bubble's right
			// side.
			if (corners[2].x > Screen.width)
			{
				targetPosition = position;
				targetPosition -= offset;
				targetPosition.x -= horizontalShift;
				rectTransform.position = targetPosition;
				Vector3 localScale = arrow.localScale;
				localScale.y = -1f;
				arrow.localScale = localScale;
				Vector2 anchorMin = arrow.anchorMin;
				anchorMin.x = 1f;
				arrow.anchorMin = anchorMin;
				arrow.anchorMax = anchorMin;
				Vector2 anchoredPosition = arrow.anchoredPosition;
				anchoredPosition.x = 5f;
				arrow.anchoredPosition = anchoredPosition;
			}
			// A final clamp keeps the bubble on screen vertically, and horizontally if the
			// mirrored side also overflows.
			rectTransform.ClampToScreenBounds();
		}

		public static ConfirmationBubble launch(OnConfirmedHandler onConfirmedHandler)
		{
			ConfirmationBubble confirmationBubble = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.confirmationBubbleGO);
			confirmationBubble.OnConfirmed += onConfirmedHandler;
			return confirmationBubble;
		}

		public static ConfirmationBubble launch(RectTransform attachedTo, OnConfirmedHandler onConfirmedHandler)
		{
			// Awake has already run inside Instantiate, so the rect is ready for positioning.
			ConfirmationBubble confirmationBubble = launch(onConfirmedHandler);
			confirmationBubble.positionTo(attachedTo);
			return confirmationBubble;
		}
	}
}
