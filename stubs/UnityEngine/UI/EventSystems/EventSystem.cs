// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// The event system (selection and the input module) and the input modules. There are no input devices, so
// no pointer is ever over anything.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;

        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private BaseInputModule m_CurrentInputModule;
        [NonSerialized] private bool m_SelectionGuard;
        [NonSerialized] private BaseEventData m_DummyData;

        /// <summary>
        /// Read-only in this stub; Unity's EventSystem.current can also be set, which moves that
        /// system to the front of the list.
        /// </summary>
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public BaseInputModule currentInputModule
        {
            get { return m_CurrentInputModule; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        public bool IsPointerOverGameObject()
        {
            return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        // Takes the first enabled input module of this object, as Unity does, and lets it process.
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            BaseInputModule module = null;
            foreach (BaseInputModule candidate in GetComponents<BaseInputModule>())
            {
                if (candidate.IsActive() && candidate.IsModuleSupported())
                {
                    module = candidate;
                    break;
                }
            }
            // When no module qualifies, this stub deactivates and drops the current module; Unity
            // keeps its current module in that case and only switches when another module can take
            // over.
            if (module != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                {
                    m_CurrentInputModule.DeactivateModule();
                }
                m_CurrentInputModule = module;
                if (module != null)
                {
                    module.ActivateModule();
                    if (m_CurrentSelected == null && m_FirstSelected != null)
                    {
                        SetSelectedGameObject(m_FirstSelected);
                    }
                }
            }
            // Unity calls UpdateModule on every input module of the object each frame and skips
            // Process on a frame where the module changed; this stub updates only the chosen
            // module and processes it on the same frame.
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.UpdateModule();
                m_CurrentInputModule.Process();
            }
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] private EventSystem m_EventSystem;
        [NonSerialized] private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                {
                    m_EventSystem = GetComponent<EventSystem>();
                }
                return m_EventSystem;
            }
        }

        public abstract void Process();

        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
            {
                m_BaseEventData = new BaseEventData(eventSystem);
            }
            return m_BaseEventData;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        [NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected PointerEventData GetLastPointerEventData(int id)
        {
            PointerEventData data;
            m_PointerData.TryGetValue(id, out data);
            return data;
        }

        // Over a game object when the last pointer data of that pointer entered one.
        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData data = GetLastPointerEventData(pointerId);
            return data != null && data.pointerEnter != null;
        }
    }

    // Sends the update event to the selected object each frame; with no mouse or keys there is no more to do.
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            if (eventSystem.currentSelectedGameObject == null)
            {
                return;
            }
            BaseEventData data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
    }
}
