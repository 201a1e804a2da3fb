// Part of the stand-in for the Unity engine: SceneManager, Scene and LoadSceneMode.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        /// <summary>
        /// Only Single exists in this stub, so every load replaces the open scenes; Unity also
        /// defines Additive.
        /// </summary>
        Single = 0
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        private SceneManager.SceneData Data
        {
            get { return SceneManager.Find(m_Handle); }
        }

        public string name
        {
            get { return Data != null ? Data.name : null; }
        }

        public int buildIndex
        {
            get { return Data != null ? Data.buildIndex : -1; }
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    // Scenes are not authored files here: the host registers, by name and build index, the code that creates a scene's
    // objects (PlayerLoopHost.RegisterScene); a load runs at the end of the frame.
    public class SceneManager
    {
        internal sealed class SceneData
        {
            internal int handle;
            internal string name;
            internal int buildIndex;
        }

        private sealed class Registered
        {
            internal string name;
            internal int buildIndex;
            internal Action build;
        }

        private sealed class PendingLoad
        {
            internal Registered scene;
            internal AsyncOperation operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;

        private static readonly List<Registered> registered = new List<Registered>();
        private static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        private static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
        private static int lastHandle;
        private static SceneData active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static SceneData Find(int handle)
        {
            SceneData data;
            return scenes.TryGetValue(handle, out data) ? data : null;
        }

        // new objects belong to the active scene (the one being built during a load)
        internal static int HandleForNewObjects
        {
            get { return active.handle; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active.handle);
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Queue(registered.Find(r => r.buildIndex == sceneBuildIndex), "with build index " + sceneBuildIndex);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Queue(registered.Find(r => r.name == sceneName), "'" + sceneName + "'");
        }

        // the load happens at the end of the frame
        private static AsyncOperation Queue(Registered scene, string what)
        {
            if (scene == null)
            {
                Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            pendingLoads.Add(new PendingLoad { scene = scene, operation = operation });
            return operation;
        }

        internal static void Register(string name, int buildIndex, Action build)
        {
            registered.RemoveAll(r => r.name == name || r.buildIndex == buildIndex);
            registered.Add(new Registered { name = name, buildIndex = buildIndex, build = build });
        }

        // end of frame: the queued loads, one after the other
        internal static void RunPendingLoads()
        {
            while (pendingLoads.Count > 0)
            {
                PendingLoad load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                Load(load.scene);
                load.operation.Complete();
            }
        }

        // a single load: the old scene's objects go, the new scene becomes the active one
        private static void Load(Registered scene)
        {
            foreach (GameObject go in Runtime.gameObjects.ToArray())
            {
                if (!go.isDestroyed && (object)go.transform.parent == null && go.m_SceneHandle != DontDestroyOnLoadHandle && !go.m_IsPrefab)
                {
                    Runtime.DestroyNow(go);
                }
            }
            foreach (SceneData old in new List<SceneData>(scenes.Values))
            {
                if (old.handle != DontDestroyOnLoadHandle)
                {
                    scenes.Remove(old.handle);
                }
            }
            SceneData data = new SceneData { handle = ++lastHandle, name = scene.name, buildIndex = scene.buildIndex };
            scenes[data.handle] = data;
            SceneData previous = active;
            active = data;
            Runtime.Suspend();
            try
            {
                scene.build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Runtime.Resume();
            }
            if (activeSceneChanged != null)
            {
                activeSceneChanged(new Scene(previous.handle), new Scene(active.handle));
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(new Scene(data.handle), LoadSceneMode.Single);
            }
        }

        // the host's reset: no scenes registered, one empty untitled scene active
        internal static void Reset()
        {
            registered.Clear();
            scenes.Clear();
            pendingLoads.Clear();
            sceneLoaded = null;
            activeSceneChanged = null;
            scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1 };
            active = new SceneData { handle = ++lastHandle, name = "", buildIndex = -1 };
            scenes[active.handle] = active;
        }
    }
}
