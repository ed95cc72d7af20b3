// Stand-in for the Unity player's scene and message loop (see README): scene roots, play mode, lifecycle messages, destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SceneState
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> pending = new List<Object>(); // marked by Destroy in play mode
        internal static bool playing;
        internal static int suppress; // > 0 while Instantiate builds a clone: its messages come after
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        // Scene objects in hierarchy order (depth first); inactive subtrees only if asked.
        internal static List<GameObject> Collect(bool includeInactive)
        {
            var l = new List<GameObject>();
            foreach (var r in roots.ToArray()) Walk(r, includeInactive, l);
            return l;
        }
        static void Walk(Transform t, bool includeInactive, List<GameObject> l)
        {
            if (!includeInactive && !t.m_GameObject.m_ActiveSelf) return;
            l.Add(t.m_GameObject);
            foreach (var c in t.m_Children) Walk(c, includeInactive, l);
        }

        // A message is a parameterless method found by name, private ones included, the most-derived declaration.
        static MethodInfo Find(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return s_Methods[(type, name)] = m;
        }

        internal static void Send(Object target, string message)
        {
            var m = Find(target.GetType(), message);
            if (m != null) Invoke(m, target, null);
        }

        // An exception thrown by a message is logged and the caller goes on, as in Unity.
        internal static void Invoke(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
        }

        // Awake (once) then OnEnable (if enabled) to a component of a live object.
        internal static void Wake(Component c)
        {
            var go = c.m_GameObject;
            if (!c.m_Awoken) { c.m_Awoken = true; Send(c, "Awake"); }
            if (!c.m_Destroyed && !c.m_EnableSent && c.IsEnabled && go.IsLive) { c.m_EnableSent = true; Send(c, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            if (!playing || suppress > 0 || !go.IsLive) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.IsLive) return;
                if (!c.m_Destroyed) Wake(c);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray()) Activate(child.m_GameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c.m_EnableSent) { c.m_EnableSent = false; Send(c, "OnDisable"); }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
        }

        // After activeSelf, the parent or the scene membership changed: send what the change implies.
        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            if (!playing || suppress > 0) return;
            bool live = go.IsLive;
            if (live && !wasLive) Activate(go);
            else if (wasLive && !live) Deactivate(go);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroying) return; // re-entry from OnDisable/OnDestroy
            go.m_Destroying = true;
            if (playing && go.IsInScene)
            {
                if (go.IsLive) Deactivate(go);
                SendDestroy(go);
            }
            if (go.m_Destroyed) return;
            var t = go.m_Transform;
            var siblings = t.Siblings;
            siblings?.RemoveAt(siblings.LastIndexOf(t));
            t.m_Parent?.OnChildrenChanged();
            MarkDestroyed(go);
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c.m_Awoken && !c.m_Destroyed) Send(c, "OnDestroy");
            foreach (var child in go.m_Transform.m_Children.ToArray()) SendDestroy(child.m_GameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            foreach (var child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
        }

        internal static void DestroyComponent(Component c)
        {
            var go = c.m_GameObject;
            if (playing && go.IsInScene)
            {
                if (c.m_EnableSent) { c.m_EnableSent = false; Send(c, "OnDisable"); }
                if (c.m_Awoken) Send(c, "OnDestroy");
            }
            go.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        internal static void ProcessPending()
        {
            for (int guard = 0; pending.Count > 0 && guard < 100; guard++)
            {
                var list = pending.ToArray();
                pending.Clear();
                foreach (var o in list) Object.DestroyImmediate(o);
            }
        }
    }
}
