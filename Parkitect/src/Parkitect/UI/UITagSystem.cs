/*
 * Registry of tagged UI elements that draws highlight frames over those whose tag is in the
 * highlight set. Elements register by tag string, and highlight adds or removes strings. Each
 * frame, Update places a pooled frame over every active, registered, highlighted element and hides
 * the surplus frames. A highlight may name a tag that is not yet registered; its frame appears
 * once the tag is added.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class UITagSystem : MonoBehaviour
	{
		private static UITagSystem __instance;

		private Dictionary<string,UITag> tags = new Dictionary<string, UITag>();

		private HashSet<string> highlights = new HashSet<string>();
		private List<RectTransform> highlightObjects = new List<RectTransform>();

		/// <summary>
		/// Created on first access as a new GameObject when no instance exists.
		/// </summary>
		public static UITagSystem Instance
		{
			get
			{
				if (__instance == null)
				{
					GameObject systemGO = new GameObject("UITagSystem");
					__instance = systemGO.AddComponent<UITagSystem>();
				}
				return __instance;
			}
		}

		private void Update()
		{
			int nextObjectIndex = 0;


			foreach (string tag in highlights)
			{
				UITag uiTag = null;
				if (!tags.TryGetValue(tag, out uiTag))
					continue;

				if (!uiTag.gameObject.activeInHierarchy)
					continue;

				// Frames are pooled by index: a new one is instantiated only when more are needed
				// than already exist.
				if (nextObjectIndex >= highlightObjects.Count)
				{
					RectTransform go = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.highlightGO);
					highlightObjects.Add(go);
				}

				Canvas canvas = uiTag.GetComponentInParent<Canvas>();
				if (canvas == null || uiTag.gameObject.FindParentWithTag("WindowMinimizer"))
					continue;

				RectTransform highlightObject = highlightObjects[nextObjectIndex];
				highlightObject.gameObject.SetActive(true);
				highlightObject.SetParent(canvas.transform);
				highlightObject.SetAsLastSibling();
				Vector3[] corners = new Vector3[4];
				uiTag.rectTransform.GetWorldCorners(corners);
				Vector3 size = corners[2] - corners[0];
				// The frame gets the element's world-space width and height plus 4 and is centered
				// on the element, so a 100 by 30 element gets a 104 by 34 frame.
				highlightObject.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(size.x) + 4);
				highlightObject.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(size.y) + 4);
				highlightObject.anchoredPosition = canvas.transform.InverseTransformPoint(corners[0] + size / 2);
			
				nextObjectIndex++;
			}

			// Frames past the last one used this frame are hidden, not destroyed, so they can be
			// reused later.
			for (int i = nextObjectIndex; i < highlightObjects.Count; i++) 
				highlightObjects[i].gameObject.SetActive (false);
		}

		public void add(UITag tag)
		{
			// A second tag with the same string is ignored, and the first registration stays.
			if (this.exists(tag.tagString))
				return;
			
			tags.Add(tag.tagString, tag);
		}

		public void remove(UITag tag)
		{
			tags.Remove(tag.tagString);
		}

		public bool exists(string tagString)
		{
			return tags.ContainsKey(tagString);
		}

		public void highlight(string tagString, bool enabled = true)
		{
			if (enabled)
			{
				highlights.Add(tagString);
			}
			else
			{
				highlights.Remove(tagString);
			}
		}

		public void clearAllHighlights()
		{
			highlights.Clear();
		}
	}

}
