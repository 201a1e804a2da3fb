using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Base of the game's tests: a fresh engine, the scenes registered as Player/ registers them, the game's data
// and user folders in a temporary folder, and every error or exception the game logs collected.
public abstract class GameTest : IDisposable
{
    protected readonly string Root;
    protected readonly List<string> Errors = new List<string>();

    protected GameTest()
    {
        // The loop host is reset before the singletons are cleared and before this test's folders
        // are made.
        PlayerLoopHost.Reset();
        ResetGameSingletons();
        // Each test gets its own root folder, which is deleted in Dispose.
        Root = Directory.CreateTempSubdirectory("parkitect-test").FullName;
        string data = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
        // The build output's Data folder is linked into the root, not copied. A build without one
        // runs with no Data under Root.
        if (Directory.Exists(data))
            Directory.CreateSymbolicLink(System.IO.Path.Combine(Root, "Data"), data);
        // one HOME a run (the game keeps some of its paths for the whole run), emptied for each test
        if (Directory.Exists(Home))
            Directory.Delete(Home, true);
        // the game's user folder, which the boot (its logs, mods and savegame folders) makes before a park is played
        Directory.CreateDirectory(System.IO.Path.Combine(Home, "Documents", "Parkitect"));
        // HOME is set before the scenes are registered, so the game's user paths resolve under
        // this test's emptied home.
        Environment.SetEnvironmentVariable("HOME", Home);
        // The log handler is subscribed before registration, so errors logged while the scenes
        // register are collected too.
        Application.logMessageReceived += OnLog;
        Player.Scenes.register(Root);
    }

    /// <summary>
    /// This is static, so it is created once per test process and shared by every test; only its
    /// contents are emptied per test.
    /// </summary>
    private static readonly string Home = Directory.CreateTempSubdirectory("parkitect-home").FullName;

    // The game's singletons (a static field holding an object of its own class) start anew, as in a new run, and so
    // does the building height that builders hand on to the next one.
    private static void ResetGameSingletons()
    {
        // The field is looked up by name. If it is renamed, GetField returns null and every test
        // fails here with a NullReferenceException.
        typeof(Builder).GetField("hasFixedGhostHeight", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        foreach (Type type in typeof(GameController).Assembly.GetTypes())
        {
            // Static fields of an open generic type can't be set through reflection, so such types
            // are skipped.
            if (type.ContainsGenericParameters)
                continue;
            // DeclaredOnly visits each static once, on the type that declares it. Only a field
            // typed exactly as its own class counts, so a singleton held as a base class or
            // interface keeps its value. Readonly statics and constants are left alone because
            // they can't be set this way.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.FieldType == type && !field.IsInitOnly && !field.IsLiteral)
                    field.SetValue(null, null);
        }
    }

    public virtual void Dispose()
    {
        // The handler is removed first, so errors logged during teardown don't land in a finished
        // test's list.
        Application.logMessageReceived -= OnLog;
        // The grid is taken before the loop host is reset; the wait below uses it.
        object visibilityGrid = GameController.Instance == null || GameController.Instance.park == null ? null : GameController.Instance.park.visibilityGrid;
        PlayerLoopHost.Reset();
        // the visibility grid's background work ends (it drops what is queued once the park is gone) before the next
        // test clears the game's singletons
        if (visibilityGrid != null)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object runner = typeof(VisibilityGrid).GetField("taskRunner", flags).GetValue(visibilityGrid);
            FieldInfo workers = typeof(ConcurrentTaskRunner).GetField("runningWorkers", flags);
            // The wait gives up after 10 seconds without throwing, and teardown goes on.
            System.Threading.SpinWait.SpinUntil(() => (int)workers.GetValue(runner) == 0, 10000);
        }
        // The root is deleted last, after the grid's workers have stopped.
        Directory.Delete(Root, true);
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        // Warnings and plain log messages are never collected.
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
            Errors.Add(message + "\n" + stackTrace);
    }

    protected static Park Park => GameController.Instance.park;

    /// <summary>Fails with the first errors logged, if any.</summary>
    protected void AssertNoErrors() => Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors.Distinct().Take(4)));

    /// <summary>Loads the park scene as the menus do (Loader) and runs frames until the park plays.</summary>
    protected void StartPark(string savegamePath = null, GameController.GameMode mode = GameController.GameMode.SCENARIO_EDITOR, ParkSettings settings = null)
    {
        GameController previous = GameController.Instance;
        Loader.Instance.loadSavegame(savegamePath, mode, settings);
        // Comparing against the previous instance keeps a park loaded over a running one from
        // passing at once on the old scene's name and controller.
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.parkSceneName && GameController.Instance != null && GameController.Instance != previous && !GameController.Instance.isLoadingGame
            && GameObject.Find("LoadingScreen") == null, realTime: true);
    }

    /// <summary>The host's mouse over a point of the world; the camera first moves over it (as its pan-to does) when it
    /// isn't in the middle of the screen, where the view looks down on it.</summary>
    protected static void MouseTo(Vector3 world)
    {
        Vector3 viewport = Camera.main.WorldToViewportPoint(world);
        // A point behind the camera (z <= 0), or in the outer quarter of either axis, gets the
        // camera moved over it first.
        if (viewport.z <= 0f || viewport.x < 0.25f || viewport.x > 0.75f || viewport.y < 0.25f || viewport.y > 0.75f)
        {
            GameController.Instance.cameraController.focusOn(world);
            Frames(1);
        }
        // while the view still eases (after the park starts, say) the mouse follows the point
        for (int i = 0; i < 300; i++)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            PlayerLoopHost.MoveMouse(screen);
            Frames(1);
            // The point counts as settled when it moved less than 0.1 pixel on screen during the
            // frame (0.01 is the squared distance).
            if ((Camera.main.WorldToScreenPoint(world) - screen).sqrMagnitude < 0.01f)
                return;
        }
    }

    /// <summary>A click of the host's mouse button over a point of the world: pressed in one frame, released in the next.</summary>
    protected static void ClickAt(Vector3 world, int button = 0)
    {
        MouseTo(world);
        Click(button);
    }

    protected static void Click(int button = 0)
    {
        PlayerLoopHost.PressMouseButton(button);
        Frames(1);
        PlayerLoopHost.ReleaseMouseButton(button);
        Frames(1);
    }

    /// <summary>The left button pressed over one point of the world and released over another, as the view showed them
    /// when it was pressed.</summary>
    protected static void Drag(Vector3 from, Vector3 to)
    {
        MouseTo(from);
        PlayerLoopHost.PressMouseButton(0);
        Frames(1);
        // The target's screen point is taken after the press frame, from the view as it is then.
        PlayerLoopHost.MoveMouse(Camera.main.WorldToScreenPoint(to));
        Frames(1);
        PlayerLoopHost.ReleaseMouseButton(0);
        Frames(1);
    }

    /// <summary>A key pressed in one frame and released in the next.</summary>
    protected static void PressKey(KeyCode key)
    {
        PlayerLoopHost.PressKey(key);
        Frames(1);
        PlayerLoopHost.ReleaseKey(key);
        Frames(1);
    }

    // Places a buildable object as the game's builders do: the prefab instantiated, positioned, turned and initialized.
    protected static T Build<T>(Prefabs prefab, Vector3 position, Vector3 forward) where T : BuildableObject
    {
        T built = UnityEngine.Object.Instantiate(AssetManager.Instance.getPrefab<T>(prefab));
        built.transform.position = position;
        built.transform.forward = forward;
        built.Initialize();
        return built;
    }

    // A straight path of tiles from one tile to another (inclusive) at the land's height.
    protected static void BuildPath(int x0, int z0, int x1, int z1, Prefabs type = Prefabs.Path)
    {
        // Sign gives -1, 0 or 1 per axis. The ends must share x or z, or lie on a 45° line;
        // otherwise the end test below never holds. For example, (50, 1) to (50, 2) builds two
        // tiles.
        int dx = System.Math.Sign(x1 - x0), dz = System.Math.Sign(z1 - z0);
        for (int x = x0, z = z0; ; x += dx, z += dz)
        {
            // Adding 0.5 puts the path in the middle of tile (x, z).
            Build<global::Path>(type, new Vector3(x + 0.5f, Park.defaultLandHeight, z + 0.5f), Vector3.forward);
            if (x == x1 && z == z1) break;
        }
    }

    // A park entrance on the border at x = 50 (outside z < 4), a spawn on the path outside, a path into the park.
    protected static void BuildEntrance(Prefabs entrance = Prefabs.ParkEntranceSmall)
    {
        BuildPath(50, 1, 50, 2);
        // The entrance sits on the tile border at z = 4, facing toward the outside (z < 4).
        Build<ParkEntranceBuilding>(entrance, new Vector3(50.5f, Park.defaultLandHeight, 4f), Vector3.back);
        Build<Spawn>(Prefabs.Spawn, new Vector3(50.5f, Park.defaultLandHeight, 1.5f), Vector3.forward);
        BuildPath(50, 5, 50, 12);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoopHost.RunFrame();
    }

    protected static void Seconds(float seconds)
    {
        // The 0.001 keeps a whole number of frames that float rounding pushes a hair over, such as
        // 120.0000001, from becoming one frame more.
        Frames(Mathf.CeilToInt(seconds / PlayerLoopHost.FrameDuration - 0.001f));
    }

    // realTime: each frame also takes a moment of the clock, as a player's frame does, for what the game waits on
    // from worker threads (the loading of the player's songs)
    protected static void RunUntil(Func<bool> condition, int maxFrames = 1200, bool realTime = false)
    {
        // The condition is checked before every frame, so one already true runs no frames.
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            PlayerLoopHost.RunFrame();
            if (realTime)
                System.Threading.Thread.Sleep(1);
        }
        // It is checked once more here, so a condition met on the very last frame still passes.
        if (!condition())
            throw new TimeoutException("condition not met after " + maxFrames + " frames");
    }
}
