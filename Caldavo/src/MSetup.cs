using UnityEngine;
using UnityEngine.Serialization;

namespace Caldavo
{
    /// <summary>
    /// A setup component to ensure the systems is initialized. For editor and/or playmode support.
    /// </summary>
    [DisallowMultipleComponent]
    public class MSetup : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        [FormerlySerializedAs("config")]
        public  MConfig         Config;

        /// <summary>
        /// Awake function for Unity. Only enabling or disabling the MSetup component can call this multiple times.
        /// </summary>
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Called by Unity whenever this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            // On first activation Awake and OnEnable both call Init. Once MManager.Instance
            // exists, the second call returns early.
            Init();
        }

        /// <summary>
        /// Method to handle the MSetup Component status
        /// </summary>
        private void Init()
        {
            // A disabled component or an existing manager is skipped silently, unlike Initialize,
            // which warns.
            if (!enabled || MManager.Instance != null) return;
            Initialize(Config);
        }

        /// <summary>
        /// Method to initialize the Caldavo Audio system
        /// </summary>
        /// <param name="config">The config asset</param>
        /// <param name="listenerGameObject">The listener GameObject for MListener to be destined to, if any.</param>
        /// <returns>True if the system was initialized</returns>
        static public bool Initialize(MConfig config, GameObject listenerGameObject = null)
        {
            if (MManager.Instance != null)
            {
                Debug.LogWarning("Caldavo System is already initialized! MSetup aborting initialization.");
                return false;
            }
            
            // Success is judged by whether MManager.Instance exists afterwards, so a failed
            // creation logs an error and returns false.
            MManager.CreateInstance(config, listenerGameObject);
            if (MManager.Instance != null)
            {
                return true;
            }
            
            Debug.LogError("Caldavo audio system not initialized properly!");
            return false;
        }
    }
}
