using Parkitect.UI;
using UnityEngine;

// Tells the player why an action could not be done: the message appears at once at the mouse cursor in the
// error style of the tooltip.
public static class ErrorMessageController
{
    public static void showErrorMessage(string message)
    {
        // Null or empty messages show nothing.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        UITooltipController tooltipController = UITooltipController.Instance;
        // Without a tooltip controller the message only goes to the log.
        if (tooltipController == null)
        {
            Debug.LogWarning(message);
            return;
        }

        // Hidden first so that the error replaces whatever tooltip was showing.
        tooltipController.hideTooltip();
        tooltipController.showTooltip(message, true);
        tooltipController.setStyle(UITooltipController.styleError);
    }
}
