/*
 * Runs the credits screen: a scroll view that scrolls itself to the end and then returns to the
 * campaign map. Start scrolls to the top, fades the camera background, starts music and waits 5 s
 * before auto-scrolling. LateUpdate treats any scroll change it did not make itself as the user
 * scrolling. That pauses auto-scroll for 2 s and shows the scrollbar. Auto-scroll speeds up
 * gradually and slows near the bottom, and 10 s after reaching the end the map scene loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CreditsController : MonoBehaviour
	{
		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private LayoutElement screenHeightSpacer;

		[SerializeField]
		private LayoutElement[] screenHeightHalfSpacers;

		[SerializeField]
		private CanvasGroup scrollbarCanvasGroup;

		[SerializeField]
		private CaldavoEvent backgroundMusic;

		public float duration = 90f;

		private string[] keysMoveUpDown = new string[2]
		{
			"CameraMoveUp",
			"CameraMoveDown"
		};

		public Color fadeBackgroundToColor;

		/// <summary>
		/// Starts high so no auto-scroll happens before Start sets the real initial delay.
		/// </summary>
		private float autoScrollTimer = 1000f;

		private bool showScrollbar;

		private float scrollSpeed;

		private float reachedEndTimer;

		/// <summary>
		/// Position auto-scroll last left; a differing value in LateUpdate means the user scrolled
		/// by key, wheel or drag.
		/// </summary>
		private float lastAutoScrollPosition;

		private MHandle backgroundMusicInstance;

		private void Awake()
		{
			// Spacers sized to the screen height let the text start and end off-screen.
			screenHeightSpacer.minHeight = Screen.height;
			LayoutElement[] spacers = screenHeightHalfSpacers;
			foreach (LayoutElement layoutElement in spacers)
			{
				layoutElement.minHeight = Screen.height / 2;
			}
			scrollbarCanvasGroup.alpha = 0f;
		}

		private void Start()
		{
			scrollRect.verticalNormalizedPosition = 1f;
			lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;
			HotkeyManager.setup();
			EscapeHierarchy.Instance.push(returnToMapScreen);
			StartCoroutine(fadeBackgroundColor());
			backgroundMusicInstance = backgroundMusic.play2D();
			autoScrollTimer = 5f;
		}

		private void OnDestroy()
		{
			if (backgroundMusicInstance != null)
			{
				backgroundMusicInstance.Stop(10f);
			}
			EscapeHierarchy.Instance.remove(returnToMapScreen);
		}

		private void LateUpdate()
		{
			if (InputManager.getKey(keysMoveUpDown))
			{
				// ScrollRect's normalized position runs from 1 at the top to 0 at the bottom;
				// holding a key moves the full length in about 10 s.
				scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp") * Time.deltaTime / 10f);
			}
			if (scrollRect.verticalNormalizedPosition != lastAutoScrollPosition)
			{
				autoScrollTimer = 2f;
				showScrollbar = true;
				scrollSpeed = 0f;
				reachedEndTimer = 0f;
				lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;
			}
			if (showScrollbar)
			{
				// The scrollbar fades in within a quarter second but takes a full second to fade
				// out.
				scrollbarCanvasGroup.alpha = Mathf.Clamp01(scrollbarCanvasGroup.alpha + Time.deltaTime * 4f);
			}
			else
			{
				scrollbarCanvasGroup.alpha = Mathf.Clamp01(scrollbarCanvasGroup.alpha - Time.deltaTime);
			}
			if (autoScrollTimer > 0f)
			{
				autoScrollTimer -= Time.unscaledDeltaTime;
				return;
			}
			showScrollbar = false;
			// Speed grows by 1/20 per second each second up to 1/duration; with the default 90 a
			// full scroll takes at least 90 s.
			scrollSpeed += Time.unscaledDeltaTime / 20f;
			scrollSpeed = Mathf.Min(scrollSpeed, 1f / duration);
			// Near the end the speed is capped at position*duration/30, but not below 0.001. With
			// duration 90 that cap is position*3, which is lower than 1/90 below about 0.0037, so
			// the scroll eases into the bottom.
			scrollSpeed = Mathf.Min(scrollSpeed, Mathf.Max(0.001f, scrollRect.verticalNormalizedPosition * duration / 30f));
			scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition - scrollSpeed * Time.unscaledDeltaTime);
			if (scrollRect.verticalNormalizedPosition <= 0.0001f)
			{
				reachedEndTimer += Time.unscaledDeltaTime;
				if (reachedEndTimer > 10f)
				{
					returnToMapScreen();
				}
			}
			// Recording the position here keeps the next frame from treating auto-scroll's own
			// movement as user input.
			lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;
		}

		private IEnumerator fadeBackgroundColor()
		{
			Color startBackgroundColor = Camera.main.backgroundColor;
			float t = 0f;
			while (t < 1f)
			{
				// Fades over about 6 s of unscaled time.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 6f);
				Camera.main.backgroundColor = Color.Lerp(startBackgroundColor, fadeBackgroundToColor, t);
				yield return null;
			}
		}

		private void returnToMapScreen()
		{
			LoadingScreen.transitionToScene("campaignMap");
		}
	}
}
