// What the start adds to the scenes, put together from the game's components as the editor's scenes held them:
// the splash menu's buttons and sub menus, the campaign map's scenario markers (one for each built-in campaign
// scenario, the tutorial first, joined by the paths that unlock them, clicked through their colliders), its main
// menu, devlog and credits buttons and the tooltip its refusals show in; in the park scene the button that opens the
// options menu and the build challenge's panel with its submit button; the lines of the credits.
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Player
{
    public static partial class Scenes
    {
        // the campaign map's markers stand this far apart, from left to right
        private const float markerSpacing = 4f;

        /// <summary>
        /// Builds the splash menu's buttons and its two sub menus. Each sub menu and the logo are
        /// also handed to the menu through Scene.set under the field names it reads, so the menu
        /// can show or hide them itself.
        /// </summary>
        private static void splashMenuButtons(SplashMenu splashMenu)
        {
            Transform menu = splashMenu.transform;
            Scene.set(splashMenu, "logoAnimator", Scene.ui<Image>("Logo", menu).gameObject);
            EditorAssets.button("Play", menu, splashMenu.clickPlay);
            RectTransform play = Scene.ui<RectTransform>("Play Menu", menu);
            Scene.set(splashMenu, "playSubMenu", play.gameObject);
            // Campaign is wired to hide rather than to a click handler, because the campaign map
            // already lies under the splash menu and only needs uncovering.
            EditorAssets.button("Campaign", play, splashMenu.hide);
            EditorAssets.button("New Park", play, splashMenu.clickNewPark);
            EditorAssets.button("Load Park", play, splashMenu.clickLoad);
            // The build challenge panel is a child of the play sub menu, so in Unity's hierarchy
            // it can only show while that sub menu is active.
            RectTransform buildChallenge = Scene.ui<RectTransform>("Build Challenge", play);
            Scene.set(splashMenu, "buildChallengePanel", buildChallenge);
            EditorAssets.button("Start Build Challenge", buildChallenge, splashMenu.clickStartBuildChallenge);
            EditorAssets.button("Scenario Editor", menu, splashMenu.clickScenarioEditor);
            RectTransform scenarioEditor = Scene.ui<RectTransform>("Scenario Editor Menu", menu);
            Scene.set(splashMenu, "scenarioSubMenu", scenarioEditor.gameObject);
            EditorAssets.button("New Scenario", scenarioEditor, splashMenu.clickNewScenario);
            EditorAssets.button("Load Scenario", scenarioEditor, splashMenu.clickLoadScenario);
            EditorAssets.button("Settings", menu, splashMenu.clickSettings);
            // This is the one top-level button whose Button is also stored on the menu, under
            // steamButton.
            Scene.set(splashMenu, "steamButton", EditorAssets.button("Steam Forums", menu, splashMenu.clickSteamForums));
            EditorAssets.button("Quit", menu, splashMenu.clickQuit);
        }

        // A marker for each campaign scenario, the tutorial first, each one unlocked by a path from the one before.
        private static void campaignMarkers(Transform scenarioTree)
        {
            // The marker at index i stands at x = i * markerSpacing, so the third scenario (i = 2)
            // sits at x = 8. buildCampaignMap later takes the largest of these x values as the
            // camera's pan limit.
            List<SavegameFile> scenarios = campaignScenarios();
            ScenarioMarker previous = null;
            for (int i = 0; i < scenarios.Count; i++)
            {
                ScenarioMarker marker = new GameObject("Marker " + scenarios[i].getName()).AddComponent<ScenarioMarker>();
                marker.transform.SetParent(scenarioTree, false);
                marker.transform.localPosition = new Vector3(i * markerSpacing, 0f, 0f);
                // The marker is tied to its scenario only through the GUID read from the save
                // header.
                marker.scenarioGUID = scenarios[i].savegameHeader.scenario.guid;
                marker.gameObject.AddComponent<SphereCollider>();
                // The dot is a child object that starts with the uncompleted material. Its
                // MeshFilter gets no mesh here.
                marker.dot = new GameObject("Dot");
                marker.dot.AddComponent<MeshFilter>();
                marker.dot.AddComponent<MeshRenderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.scenarioMarkerUncompletedMaterial;
                marker.dot.AddComponent<Animator>();
                marker.dot.transform.SetParent(marker.transform, false);
                // The first marker has no previous one, so n scenarios give n - 1 connections,
                // each joining a marker to the one before it in sorted order.
                if (previous != null)
                {
                    scenarioConnection(previous, marker);
                }
                previous = marker;
            }
        }

        /// <summary>
        /// Refreshes the campaign cache, then sorts the files. The tutorial's GUID gets key 0 and
        /// sorts ahead of all others (key 1), and ties are broken by file name with ordinal
        /// comparison, so the order is independent of culture. For files b, a and t, with t the
        /// tutorial, the result is t, a, b. If no file carries the tutorial GUID, the order is by
        /// file name alone. Both the markers and the devlog call this method, so they agree on the
        /// order.
        /// </summary>
        private static List<SavegameFile> campaignScenarios()
        {
            string tutorialGUID = ScriptableSingleton<AssetManager>.Instance.tutorialGUID;
            SavegameManager.Campaign.updateCache();
            return SavegameManager.Campaign.getFiles()
                .OrderBy(file => file.savegameHeader.scenario.guid == tutorialGUID ? 0 : 1)
                .ThenBy(file => System.IO.Path.GetFileName(file.path), System.StringComparer.Ordinal).ToList();
        }

        // the path from one marker to the next, a curve whose length the editor measured and saved
        private static void scenarioConnection(ScenarioMarker from, ScenarioMarker to)
        {
            // The connection is parented to the scenario tree beside the markers, not under either
            // marker.
            GameObject connectionGO = new GameObject("Connection " + from.name + " - " + to.name);
            connectionGO.transform.SetParent(from.transform.parent, false);
            ScenarioConnection connection = connectionGO.AddComponent<ScenarioConnection>();
            connection.connectsFrom = from;
            connection.connectsTo = to;
            Vector3 start = from.transform.localPosition;
            Vector3 end = to.transform.localPosition;
            // A single cubic Bézier runs from marker to marker. Its control points sit at one
            // third and two thirds of the way and are pushed one unit forward and one unit back on
            // z, which gives an S bend. From (0,0,0) to (4,0,0), p1 is (1.33,0,1) and p2 is
            // (2.67,0,-1).
            connection.curves.Add(new ScenarioConnection.ScenarioBezierCurve
            {
                p0 = start,
                p1 = Vector3.Lerp(start, end, 1f / 3f) + Vector3.forward,
                p2 = Vector3.Lerp(start, end, 2f / 3f) - Vector3.forward,
                p3 = end
            });
            connection.update();
        }

        /// <summary>
        /// Finds the campaign UI and splash menu by type, so it must run after buildCampaignMap has
        /// made them. The Main Menu button calls show, which reverses the Campaign button's hide.
        /// </summary>
        static partial void campaignMapStart(Canvas menuCanvas)
        {
            CampaignUIController campaignUI = Object.FindObjectOfType<CampaignUIController>();
            SplashMenu splashMenu = Object.FindObjectOfType<SplashMenu>();
            EditorAssets.button("Main Menu", campaignUI.transform, splashMenu.show);

            DevlogButton devlog = Scene.ui<DevlogButton>("Devlog", campaignUI.transform);
            // UnityEventTools.AddPersistentListener stores the call in the event's serialized
            // persistent listeners, as the inspector would, rather than adding a runtime listener.
            UnityEventTools.AddPersistentListener(devlog.gameObject.AddComponent<Button>().onClick, devlog.onClick);
            devlog.windowContentGO = devlogWindow();

            CreditsButton credits = Scene.ui<CreditsButton>("Credits", campaignUI.transform);
            UnityEventTools.AddPersistentListener(credits.gameObject.AddComponent<Button>().onClick, credits.onClick);
            tooltip(menuCanvas.transform);
        }

        // The devlog: an entry for each campaign scenario after the tutorial, shown once its marker is unlocked and
        // readable once the scenario is fully completed.
        private static DevlogWindow devlogWindow()
        {
            // Skip(1) drops the first sorted scenario, which is the tutorial whenever one exists.
            // The date uses entries.Count + 1 before the Add, so the entries read Devlog 1, Devlog
            // 2 and so on. Three campaign files including the tutorial give two entries.
            DevlogWindow window = EditorAssets.window<DevlogWindow>("Devlog", "DevlogWindow");
            Transform root = window.transform;
            List<DevlogEntry> entries = new List<DevlogEntry>();
            foreach (SavegameFile scenario in campaignScenarios().Skip(1))
            {
                entries.Add(new DevlogEntry { scenarioGUID = scenario.savegameHeader.scenario.guid, date = "Devlog " + (entries.Count + 1), description = "How " + scenario.getName() + " was made." });
            }
            Scene.set(window, "devlogEntries", entries.ToArray());
            RectTransform dates = Scene.ui<RectTransform>("Dates", root);
            Scene.set(window, "datesContent", dates);
            Scene.set(window, "datesToggleGroup", dates.gameObject.AddComponent<ToggleGroup>());
            Scene.set(window, "backgroundImage", Scene.ui<Image>("Background", root));
            // The description panel holds the date, text, picture and video. For each of the
            // picture and video, both the panel and the component inside it are stored, so the
            // window can switch a panel while filling its component.
            RectTransform description = Scene.ui<RectTransform>("Description", root);
            Scene.set(window, "devlogDescriptionPanel", description);
            Scene.set(window, "devlogDate", Scene.ui<TextMeshProUGUI>("Date", description));
            Scene.set(window, "devlogDescription", Scene.ui<TextMeshProUGUI>("Text", description));
            RectTransform image = Scene.ui<RectTransform>("Picture", description);
            Scene.set(window, "devlogImagePanel", image);
            Scene.set(window, "devlogImage", Scene.ui<Image>("Image", image));
            RectTransform video = Scene.ui<RectTransform>("Video", description);
            Scene.set(window, "devlogVideoPlayerPanel", video);
            Scene.set(window, "devlogVideoPlayerCanvas", Scene.ui<RawImage>("Canvas", video));
            Scene.set(window, "devlogVideoPlayer", Scene.ui<UnityEngine.Video.VideoPlayer>("Player", video));
            return window;
        }

        /// <summary>
        /// Camera.main here is the camera tagged MainCamera that buildPark made before calling
        /// this. The blur is added switched off.
        /// </summary>
        static partial void parkStart(Canvas canvas)
        {
            Camera.main.gameObject.AddComponent<BlurOptimized>().enabled = false;

            OptionsMenuButton options = Scene.ui<OptionsMenuButton>("Options", canvas.transform);
            UnityEventTools.AddPersistentListener(options.gameObject.AddComponent<Button>().onClick, options.onOpenOptionsMenu);

            // The build challenge controller gets its budget text and submit button as children,
            // and the button's click is stored as a persistent listener.
            BuildChallengeController buildChallenge = Scene.ui<BuildChallengeController>("Build Challenge", canvas.transform);
            Scene.set(buildChallenge, "sceneryBudgetLimitText", Scene.ui<TextMeshProUGUI>("Scenery Budget Limit", buildChallenge.transform));
            BuildChallengeSubmitButton submit = Scene.ui<BuildChallengeSubmitButton>("Submit", buildChallenge.transform);
            UnityEventTools.AddPersistentListener(submit.gameObject.AddComponent<Button>().onClick, submit.onSubmit);
        }

        /// <summary>
        /// Makes one text object per line under the credits' scroll content, in array order, each
        /// named after the line it shows.
        /// </summary>
        private static void creditsLines(RectTransform content)
        {
            foreach (string line in new[] { "Parkitect", "Credits", "Thank you for playing!" })
            {
                Scene.ui<TextMeshProUGUI>(line, content).text = line;
            }
        }
    }
}
