/*
 * Registers a tagged UI element with UITagSystem when it starts and unregisters it when destroyed,
 * exposing its RectTransform and tag string.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UITag : MonoBehaviour
	{
		public string tagString;
		
		public RectTransform rectTransform { get; private set; }
		
		private void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
		}

		private void Start()
		{
			UITagSystem.Instance.add(this);
		}

		private void OnDestroy()
		{
			UITagSystem.Instance.remove(this);
		}
	}
}
