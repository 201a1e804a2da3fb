/*
 * Shows a short-lived notification. Once made active, it fades in, stays for fadeOutCountdown
 * seconds of unscaled time, then fades out while drifting upward and destroys its own GameObject.
 * SystemNotificationManager creates it, fills it through setValues and decides when to activate
 * it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class SystemNotification : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI headerText;
		[SerializeField]
		private TextMeshProUGUI contentText;
		
		private const float fadeOutCountdown = 5f;
		private const float offsetDistance   = 10f;

		private CanvasGroup canvasGroup;
		
		public RectTransform rectTransform { get; private set; }

		private void Awake()
		{
			this.canvasGroup = this.GetComponent<CanvasGroup>();
			this.rectTransform = this.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Start runs only once the object is active, so the timing begins when the manager places
		/// it, not when it is spawned.
		/// </summary>
		private void Start()
		{
			this.StartCoroutine(this.animate());
		}

		public void setValues(string header, string content)
		{
			// An empty header or content hides that text element instead of leaving an empty line.
			if (!string.IsNullOrEmpty(header))
				this.headerText.text = header;
			else
				this.headerText.gameObject.SetActive(false);
			
			if(!string.IsNullOrEmpty(content))
				this.contentText.text = content;
			else
				this.contentText.gameObject.SetActive(false);
		}

		private IEnumerator animate()
		{
			float t = 0;
			while (t < 1)
			{
				// offsetDistance also sets the fade-in rate here: 10 per second of unscaled time,
				// so the fade-in takes about 0.1 s.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime*SystemNotification.offsetDistance);
				this.canvasGroup.alpha = t;
				yield return null;
			}
			
			yield return this.StartCoroutine(this.fadeOut(SystemNotification.fadeOutCountdown));
		}
		
		private IEnumerator fadeOut(float countdownDuration)
		{
			yield return this.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(countdownDuration));

			float startY = this.transform.position.y;

			float t = 0;
			while (t < 1)
			{
				// The fade-out runs at a rate of 2 per second, taking about 0.5 s, while the
				// notification moves up by offsetDistance from where it stood when the fade began.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime*2);
				this.canvasGroup.alpha = 1 - t;
				
				Vector3 pos = this.transform.position;
				pos.y = Mathf.Lerp(startY, startY+SystemNotification.offsetDistance, t);
				this.transform.position = pos;
				
				yield return null;
			}

			GameObject.Destroy(this.gameObject);
		}
	}
}
