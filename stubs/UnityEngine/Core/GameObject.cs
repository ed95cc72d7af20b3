// Stand-in for Unity's UnityEngine.GameObject (see README): only the members Dalvorio calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_Destroying;
        internal bool m_Template; // on a root: outside the scene (Resources template, editor asset)

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool template)
        {
            this.name = name;
            m_Template = template;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            if (!template) SceneState.roots.Add(m_Transform);
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// Any string is stored here, while Unity rejects a tag that is not defined in its tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        internal bool IsInScene => !m_Destroyed && !m_Transform.root.m_GameObject.m_Template;
        internal bool IsLive => activeInHierarchy && IsInScene; // receives messages in play mode

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = IsLive;
            m_ActiveSelf = value;
            SceneState.LiveChanged(this, was);
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in m_Components) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        // Self then ancestors; only active objects unless includeInactive.
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    var c = t.m_GameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        // Self included, depth first; only active objects unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(m_Transform, includeInactive, l);
            return l.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> l)
        {
            foreach (var c in t.m_GameObject.m_Components) if (c is T x) l.Add(x);
            foreach (var child in t.m_Children)
                if (includeInactive || child.m_GameObject.m_ActiveSelf) Collect(child, includeInactive, l);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds the [RequireComponent] types first; in play mode on an active object sends Awake and OnEnable at once.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : ReplaceTransform(componentType);
            var comp = AddComponentRaw(componentType);
            Serializer.ApplyDefaults(comp);
            if (SceneState.playing && SceneState.suppress == 0 && IsLive) SceneState.Wake(comp);
            return comp;
        }

        internal Component AddComponentRaw(Type type)
        {
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_GameObject = this;
            m_Components.Add(comp);
            return comp;
        }

        // A Transform subclass (RectTransform) takes the place of the Transform: same parent, sibling index, children, local TRS.
        internal Transform ReplaceTransform(Type type)
        {
            var old = m_Transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.m_LocalPosition = old.m_LocalPosition; t.m_LocalRotation = old.m_LocalRotation; t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            var siblings = old.Siblings;
            if (siblings != null) siblings[siblings.IndexOf(old)] = t;
            foreach (var c in old.m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
            Serializer.ApplyDefaults(t);
            t.OnParentChanged();
            return t;
        }

        // Calls the named method on every MonoBehaviour of the object (works in edit mode too).
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // This stub also delivers messages to inactive objects, while Unity sends none to
            // deactivated objects.
            bool received = false;
            foreach (var c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = Array.Find(t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                        x => x.Name == methodName && (x.GetParameters().Length == 0
                            || (x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))));
                    if (m == null) continue;
                    SceneState.Invoke(m, c, m.GetParameters().Length == 0 ? null : new[] { value });
                    received = true;
                    break;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in SceneState.Collect(false)) if (go.tag == tag) return go;
            return null;
        }
    }
}
