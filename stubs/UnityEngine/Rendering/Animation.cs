// Part of the stand-in for the Unity engine (see README.md): the Animator keeps its parameters and the state it was told to play; nothing moves.
// Of the controller it knows only its layers and the states that play once: such a state plays on its own layer, lasts its length, sends its animation event, and then the layer goes back to its default state; any other state plays on the base layer until another is played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Tag;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_FullPath; } }
        public int nameHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> animators = new List<Animator>();

        public RuntimeAnimatorController runtimeAnimatorController;

        // Runtime state, which Instantiate does not copy: a clone starts from the defaults, as in Unity.
        [System.NonSerialized] private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [System.NonSerialized] private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [System.NonSerialized] private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        [System.NonSerialized] private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public Animator()
        {
            animators.Add(this);
        }

        // Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetFloat(int id, float value) { floats[id] = value; }

        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

        // A trigger is a bool parameter that a transition resets; without a controller no transition
        // consumes it, so a set trigger stays set until reset.
        public void SetTrigger(int id) { bools[id] = true; }
        public void ResetTrigger(int id) { bools[id] = false; }

        public int GetLayerIndex(string layerName)
        {
            return runtimeAnimatorController == null ? -1 : runtimeAnimatorController.layers.IndexOf(layerName);
        }

        public float GetLayerWeight(int layerIndex)
        {
            float w;
            return layerWeights.TryGetValue(layerIndex, out w) ? w : (layerIndex <= 0 ? 1f : 0f);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        private static int LayerKey(int layer)
        {
            return layer < 0 ? 0 : layer;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Before any state is played this gives an all-zero info, where Unity reports the
            // layer's default state.
            AnimatorStateInfo info;
            states.TryGetValue(LayerKey(layerIndex), out info);
            return info;
        }

        // no controller: a state never blends into another
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            SetState(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { SetState(stateNameHash, layer, normalizedTime); }

        // A cross-fade needs the controller to advance it; the stand-in goes to the target state at once.
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) { Play(stateHashName); }

        // A layer of -1 plays the state on the layer it belongs to.
        private void SetState(int fullPath, int layer, float normalizedTime)
        {
            RuntimeAnimatorController.OneOffState oneOff = default(RuntimeAnimatorController.OneOffState);
            bool isOneOff = runtimeAnimatorController != null && runtimeAnimatorController.oneOffStates.TryGetValue(fullPath, out oneOff);
            int key = layer < 0 && isOneOff ? oneOff.layer : LayerKey(layer);
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(key);
            bool sameState = info.m_FullPath == fullPath;
            info.m_FullPath = fullPath;
            info.m_Tag = isOneOff ? oneOff.tag : 0;
            // A negative infinity keeps the time of a state that is playing already, else starts it at 0.
            info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? (sameState ? info.m_NormalizedTime : 0f) : normalizedTime;
            states[key] = info;
        }

        // Back to the default state: the animator forgets the states it was told to play.
        public void Rebind()
        {
            states.Clear();
        }

        // A state that plays once moves on by the time given, sends its event when it passes the event's time, and
        // at its end leaves the layer to its default state.
        public void Update(float deltaTime)
        {
            if (runtimeAnimatorController == null)
            {
                return;
            }
            foreach (int layer in new List<int>(states.Keys))
            {
                AnimatorStateInfo info = states[layer];
                RuntimeAnimatorController.OneOffState oneOff;
                // Only one-off states move on; any other state keeps its normalizedTime, which in
                // Unity grows as it plays.
                if (!runtimeAnimatorController.oneOffStates.TryGetValue(info.m_FullPath, out oneOff))
                {
                    continue;
                }
                float before = info.m_NormalizedTime * oneOff.length;
                info.m_NormalizedTime += deltaTime / oneOff.length;
                if (info.m_NormalizedTime >= 1f)
                {
                    states.Remove(layer);
                }
                else
                {
                    states[layer] = info;
                }
                if (oneOff.eventFunction != null && before < oneOff.eventTime && info.m_NormalizedTime * oneOff.length >= oneOff.eventTime)
                {
                    gameObject.SendMessage(oneOff.eventFunction);
                }
            }
        }

        // the engine's animation update, between Update and LateUpdate: every enabled animator moves on by the frame's time
        internal static void UpdateAll()
        {
            animators.RemoveAll(a => a == null);
            foreach (Animator animator in animators.ToArray())
            {
                if (animator.isActiveAndEnabled)
                {
                    animator.Update(Time.deltaTime);
                }
            }
        }
    }

    // What the stand-in knows of an animator controller, which the editor makes: its layers in order, and the states
    // that play once, each on the layer its full path begins with, with its length in seconds, its tag and the
    // animation event its clip sends (a function of the animator's object, called at a time in seconds).
    public class RuntimeAnimatorController : Object
    {
        internal struct OneOffState
        {
            public int layer;
            public float length;
            public int tag;
            public string eventFunction;
            public float eventTime;
        }

        internal readonly List<string> layers = new List<string>();
        internal readonly Dictionary<int, OneOffState> oneOffStates = new Dictionary<int, OneOffState>();

        public void AddLayer(string name) { layers.Add(name); }

        public void AddOneOffState(string fullPath, float length, string tag = null, string eventFunction = null, float eventTime = 0f)
        {
            int layer = Mathf.Max(0, layers.IndexOf(fullPath.Substring(0, fullPath.IndexOf('.'))));
            oneOffStates[Animator.StringToHash(fullPath)] = new OneOffState { layer = layer, length = length, tag = tag == null ? 0 : Animator.StringToHash(tag), eventFunction = eventFunction, eventTime = eventTime };
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public static class AnimatorUtility
    {
        // Unity removes the bones of an optimised hierarchy; the stand-in keeps the hierarchy as it is,
        // so every exposed transform is still where the caller expects it.
        public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms)
        {
        }
    }
}
