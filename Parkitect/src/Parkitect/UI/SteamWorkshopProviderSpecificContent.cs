/*
 * Opens the Steam Workshop legal agreement in the Steam overlay when the terms of service link is
 * clicked, and does nothing when Steam is not initialized.
 */
using Steamworks;
using UnityEngine;

namespace Parkitect.UI
{
    /**
     * Content popped out when sharing steam content.
     */
    public class SteamWorkshopProviderSpecificContent : MonoBehaviour
    {
        public void onClickTermsOfService()
        {
            if (SteamManager.Initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
            }
        }
    }
}
