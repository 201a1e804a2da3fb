/*
 * Base for windows holding a blueprint picker, forwarding name filtering to that picker.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public abstract class BlueprintBaseWindow : UIWindow
	{
		[SerializeField]
		protected BlueprintPicker blueprintPicker;

		public void loadFilteredBy(string referenceName)
		{
			this.blueprintPicker.loadFilteredBy(referenceName);
		}
	}
}
