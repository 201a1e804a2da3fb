// Part of the stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        // enabling calls OnEnable (and, the first time, Start before the next Update); disabling calls OnDisable
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (isDestroyed || (object)m_GameObject == null || !awoken || !m_GameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Runtime.Activate(this);
                }
                else
                {
                    Runtime.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && (object)m_GameObject != null && !isDestroyed && m_GameObject.activeInHierarchy; }
        }
    }
}
