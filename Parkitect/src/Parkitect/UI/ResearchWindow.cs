/*
 * Declares a window type for research that adds nothing to UIWindow.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ResearchWindow : UIWindow
	{
    }
}
