/*
 * Base for UI windows that caches its RectTransform in Awake. rectTransform is null before Awake
 * runs, so subclasses overriding Awake must call base.Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{	
	public class UIWindowBase : UIBehaviour
    {
        public RectTransform rectTransform { get; private set; }

        protected override void Awake()
		{
			base.Awake();

            rectTransform = GetComponent<RectTransform>();
		}		
	}
}
