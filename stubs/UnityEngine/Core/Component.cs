// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (see README): only the members Dalvorio calls.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_EnableSent, m_Started; // lifecycle messages sent so far
        internal virtual bool IsEnabled => true;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal override bool IsEnabled => m_Enabled;

        // In play mode, on an active object, switching sends OnEnable / OnDisable.
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!SceneState.playing || SceneState.suppress > 0 || !m_Awoken || m_GameObject == null || !m_GameObject.IsLive) return;
                if (value && !m_EnableSent) { m_EnableSent = true; SceneState.Send(this, "OnEnable"); }
                else if (!value && m_EnableSent) { m_EnableSent = false; SceneState.Send(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    /// <summary>
    /// MonoBehaviour adds no members in this stub, unlike Unity's MonoBehaviour, which provides
    /// coroutines, Invoke and print.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
