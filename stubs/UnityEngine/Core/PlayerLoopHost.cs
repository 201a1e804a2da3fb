// Stand-in player loop, not Unity API: the host (Player/, tests) registers scenes and runs frames with a fixed time step.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Runs repeat exactly: time moves by FrameDuration a frame, never by the wall clock.
    public static class PlayerLoopHost
    {
        // real seconds per frame
        public static float FrameDuration = 1f / 60f;

        // root of Application's paths: env STANDIN_DATA_ROOT, else <current dir>/PlayerData
        public static string DataRoot = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STANDIN_DATA_ROOT"))
            ? Path.Combine(Directory.GetCurrentDirectory(), "PlayerData")
            : Environment.GetEnvironmentVariable("STANDIN_DATA_ROOT");

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            SceneManager.Register(name, buildIndex, build);
        }

        // Marks a GameObject built in code as a prefab asset, as the editor would hold it: it and its children are
        // in no scene, never wake or update, survive scene loads, and Instantiate makes live copies of it.
        public static void MakePrefab(GameObject root)
        {
            root.m_IsPrefab = true;
            root.m_SceneHandle = 0;
            Runtime.UpdateActivation(root);
        }

        // Loads a ScriptableObject asset as the player does: the object is made, fill sets its serialized data
        // (what the editor saved), and only then it wakes (Awake, OnEnable).
        public static T LoadAsset<T>(Action<T> fill) where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            SerializationRules.FillDefaults(asset);
            fill(asset);
            ScriptableObject.Wake(asset);
            return asset;
        }

        // ---- the devices: whoever drives the loop moves the mouse (screen pixels from the bottom left) and presses and
        // releases its buttons (0 left, 1 right, 2 middle), the keys, the input settings' virtual buttons and the wheel;
        // the next frame sees the change (Input's ...Down and ...Up in that frame only) ----

        public static void MoveMouse(Vector2 position)
        {
            Input.s_MousePosition = new Vector3(position.x, position.y, 0f);
        }

        public static void PressMouseButton(int button)
        {
            Input.SetHeld(button, true);
        }

        public static void ReleaseMouseButton(int button)
        {
            Input.SetHeld(button, false);
        }

        public static void PressKey(KeyCode key)
        {
            Input.SetHeld(key, true);
        }

        public static void ReleaseKey(KeyCode key)
        {
            Input.SetHeld(key, false);
        }

        public static void PressButton(string virtualButton)
        {
            Input.SetHeld(virtualButton, true);
        }

        public static void ReleaseButton(string virtualButton)
        {
            Input.SetHeld(virtualButton, false);
        }

        public static void ScrollMouseWheel(float amount)
        {
            Input.Scroll(amount);
        }

        // clicks the immediate-mode GUI control with this label in the next OnGUI pass: the next Button with it answers
        // true, the next Toggle with it the flipped value
        public static void ClickGUI(string label)
        {
            GUI.s_Clicks.Add(label);
        }

        // one frame: fixed steps, mouse messages, Update, coroutines, Invoke timers, LateUpdate, culling, OnGUI, end of frame
        public static void RunFrame()
        {
            Runtime.mainThread = System.Threading.Thread.CurrentThread;
            Debug.FlushOtherThreads();
            Time.BeginFrame(FrameDuration);
            Input.BeginFrame();
            Runtime.RunPendingStarts();
            while (Time.NextFixedStep())
            {
                Time.s_InFixedStep = true;
                try
                {
                    Runtime.RunUpdates(Runtime.FixedUpdatePhase);
                    Physics.SendTriggerMessages();
                    Coroutine.RunAfterFixedUpdate();
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
                Runtime.RunPendingStarts();
            }
            Physics.SendMouseMessages();
            Runtime.RunUpdates(Runtime.UpdatePhase);
            Runtime.RunPendingStarts();
            Coroutine.RunAfterUpdate();
            MonoBehaviour.RunInvokes();
            Runtime.RunPendingStarts();
            Animator.UpdateAll();
            Runtime.RunUpdates(Runtime.LateUpdatePhase);
            CullingGroup.CullAll();
            Runtime.RunUpdates(Runtime.GUIPhase);
            GUI.s_Clicks.Clear();
            Coroutine.RunEndOfFrame();
            Runtime.RunPendingDestroys();
            SceneManager.RunPendingLoads();
        }

        // frames until Application.Quit() or maxFrames (< 0: no limit); answers the number of frames run.
        // On Quit, OnApplicationQuit is sent, PlayerPrefs are saved and every object is destroyed, as the player does.
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!Runtime.quitRequested && (maxFrames < 0 || frames < maxFrames))
            {
                RunFrame();
                frames++;
            }
            if (Runtime.quitRequested)
            {
                Runtime.SendApplicationQuit();
                PlayerPrefs.Save();
                Runtime.DestroyEverything();
            }
            return frames;
        }

        // for tests: every object destroyed at once, no scenes, time and random numbers back to their start, nothing held or clicked, no navigation mesh, the quit flag and all callbacks cleared
        public static void Reset()
        {
            Runtime.DestroyEverything();
            Coroutine.Clear();
            MonoBehaviour.ClearInvokes();
            SceneManager.Reset();
            Application.ClearCallbacks();
            PlayerPrefs.Unload();
            Time.Reset();
            Random.Reset();
            Input.Reset();
            CullingGroup.Clear();
            Physics.Reset();
            GUI.s_Clicks.Clear();
            AI.NavMesh.s_Added.Clear();
        }
    }
}
