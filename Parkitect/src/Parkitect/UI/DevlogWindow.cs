/*
 * Window that lists devlog entries by scenario and shows the chosen one's text and media. Awake
 * adds a DevlogDateEntry row for each entry whose scenario is unlocked, all joined in one toggle
 * group. A row that is toggled on calls setActiveEntry, which shows the description and either a
 * picture or a video. Videos are prepared and sized in a coroutine, and the handle to that
 * coroutine is kept so that picking another entry stops it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Parkitect.UI
{
	public class DevlogWindow : UIWindow
	{
		[SerializeField]
		private DevlogEntry[] devlogEntries;

		[SerializeField]
		private RectTransform datesContent;

		[SerializeField]
		private ToggleGroup datesToggleGroup;

		[SerializeField]
		private RectTransform devlogDescriptionPanel;

		[SerializeField]
		private Image backgroundImage;

		[SerializeField]
		private TextMeshProUGUI devlogDate;

		[SerializeField]
		private TextMeshProUGUI devlogDescription;

		[SerializeField]
		private RectTransform devlogImagePanel;

		[SerializeField]
		private Image devlogImage;

		[SerializeField]
		private RectTransform devlogVideoPlayerPanel;

		[SerializeField]
		private RawImage devlogVideoPlayerCanvas;

		[SerializeField]
		private VideoPlayer devlogVideoPlayer;

		private Coroutine playClipCoroutine;

		protected override void Awake()
		{
			base.Awake();
			devlogDescriptionPanel.gameObject.SetActive(false);
			devlogImagePanel.gameObject.SetActive(false);
			devlogVideoPlayerPanel.gameObject.SetActive(false);
			DevlogEntry[] entries = devlogEntries;
			foreach (DevlogEntry devlogEntry in entries)
			{
				// Without a campaign map controller in the scene, every entry is listed; with one,
				// only entries whose scenario marker is unlocked.
				if (!(CampaignMapController.Instance != null) || CampaignMapController.Instance.getScenarioMarker(devlogEntry.scenarioGUID).isUnlocked())
				{
					DevlogDateEntry devlogDateEntry = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.devlogDateEntryGO);
					devlogDateEntry.transform.SetParent(datesContent, false);
					devlogDateEntry.toggle.group = datesToggleGroup;
					devlogDateEntry.setDevlogEntry(this, devlogEntry);
				}
			}
		}

		public void setActiveEntry(DevlogEntry devlogEntry)
		{
			devlogDescriptionPanel.gameObject.SetActive(true);
			backgroundImage.gameObject.SetActive(false);
			devlogDescription.text = devlogEntry.description;
			devlogDate.text = devlogEntry.date;
			// Stops a video still preparing for the previous entry so it cannot later start in the
			// new entry's view.
			if (playClipCoroutine != null)
			{
				StopCoroutine(playClipCoroutine);
			}
			devlogImagePanel.gameObject.SetActive(false);
			devlogVideoPlayerPanel.gameObject.SetActive(false);
			// A picture takes precedence; the video is used only when there is no picture.
			if (devlogEntry.picture)
			{
				devlogImagePanel.gameObject.SetActive(true);
				devlogImage.sprite = devlogEntry.picture;
				devlogImage.preserveAspect = true;
			}
			else if (devlogEntry.videoClip)
			{
				devlogVideoPlayerPanel.gameObject.SetActive(true);
				playClipCoroutine = StartCoroutine(playClip(devlogEntry.videoClip));
			}
		}

		private IEnumerator playClip(VideoClip videoClip)
		{
			devlogVideoPlayer.clip = videoClip;
			devlogVideoPlayer.Prepare();
			// Waits frame by frame until the clip is prepared, because the texture and its size
			// are only available then.
			while (!devlogVideoPlayer.isPrepared)
			{
				yield return null;
			}
			devlogVideoPlayerCanvas.texture = devlogVideoPlayer.texture;
			devlogVideoPlayerCanvas.SetNativeSize();
			// Shrinks to fit the panel on both axes while keeping the aspect ratio, but never
			// enlarges. For example, a 1280x720 clip in a 640x480 panel gives min(0.5, 0.667) =
			// 0.5, so 640x360.
			float scaleFactor = 1f;
			if (devlogVideoPlayerCanvas.rectTransform.sizeDelta.x > devlogVideoPlayerPanel.sizeDelta.x)
			{
				scaleFactor = Mathf.Min(scaleFactor, devlogVideoPlayerPanel.sizeDelta.x / devlogVideoPlayerCanvas.rectTransform.sizeDelta.x);
			}
			if (devlogVideoPlayerCanvas.rectTransform.sizeDelta.y > devlogVideoPlayerPanel.sizeDelta.y)
			{
				scaleFactor = Mathf.Min(scaleFactor, devlogVideoPlayerPanel.sizeDelta.y / devlogVideoPlayerCanvas.rectTransform.sizeDelta.y);
			}
			devlogVideoPlayerCanvas.rectTransform.sizeDelta *= scaleFactor;
			devlogVideoPlayer.Play();
		}
	}
}
