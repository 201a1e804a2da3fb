/*
 * Debug window with one button that wipes all Steam stats and achievements for the user and pushes
 * the reset to Steam.
 */
using UnityEngine;
using Steamworks;

internal class AchievementsDebugWindow : DebugWindow {
    public override string getName() {
        return "Achievements";
    }

    protected override void drawUI() {
        if (GUI.Button(new Rect(0f, 25f, 220f, 20f), "Reset achievements")) {
            SteamUserStats.ResetAllStats(true);
            SteamUserStats.StoreStats();
        }
    }
}
