// Part of the stand-in for the Unity engine (see PLAN.md): the Animator keeps its parameters and the state it was told to play; it has no controller, so states never change by themselves and nothing moves.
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
        // Runtime state, which Instantiate does not copy: a clone starts from the defaults, as in Unity.
        [System.NonSerialized] private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [System.NonSerialized] private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [System.NonSerialized] private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        [System.NonSerialized] private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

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
            return -1;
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

        private void SetState(int fullPath, int layer, float normalizedTime)
        {
            int key = LayerKey(layer);
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(key);
            bool sameState = info.m_FullPath == fullPath;
            info.m_FullPath = fullPath;
            info.m_Tag = 0;
            // A negative infinity keeps the time of a state that is playing already, else starts it at 0.
            info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? (sameState ? info.m_NormalizedTime : 0f) : normalizedTime;
            states[key] = info;
        }

        // Back to the default state: the animator forgets the states it was told to play.
        public void Rebind()
        {
            states.Clear();
        }

        public void Update(float deltaTime)
        {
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
