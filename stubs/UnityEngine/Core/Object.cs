// Stand-in for Unity's UnityEngine.Object (see README): identity, Unity's null semantics, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = ++s_NextId;
        string m_Name = "";
        internal bool m_Destroyed, m_MarkedForDestroy;

        public virtual string name { get => m_Name; set => m_Name = value; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => (other == null || other is Object) && Compare(this, other as Object);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object o) => !((object)o == null || o.m_Destroyed);
        public static bool operator ==(Object x, Object y) => Compare(x, y);
        public static bool operator !=(Object x, Object y) => !Compare(x, y);
        static bool Compare(Object x, Object y)
        {
            bool xn = (object)x == null, yn = (object)y == null;
            if (xn && yn) return true;
            if (yn) return x.m_Destroyed;
            if (xn) return y.m_Destroyed;
            return ReferenceEquals(x, y);
        }

        public static Object Instantiate(Object original) => Serializer.Instantiate(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent) => Serializer.Instantiate(original, parent, false, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Serializer.Instantiate(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Serializer.Instantiate(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // In play mode the object goes at the end of the Host frame; in edit mode at once.
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // In edit mode this stub destroys at once, where Unity logs an error asking for
            // DestroyImmediate.
            if (!SceneState.playing) { DestroyImmediate(obj); return; }
            if (obj.m_MarkedForDestroy) return;
            obj.m_MarkedForDestroy = true;
            SceneState.pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go: SceneState.DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: SceneState.DestroyComponent(c); break;
                case ScriptableObject so:
                    SceneState.Send(so, "OnDisable");
                    SceneState.Send(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }

        // Scene components (interfaces allowed) or GameObjects, in hierarchy order; inactive objects only if asked.
        public static T[] FindObjectsOfType<T>(bool includeInactive = false)
        {
            // Any T is accepted here, interfaces included, unlike Unity's generic
            // FindObjectsOfType, which is constrained to Object types.
            var result = new List<T>();
            foreach (var go in SceneState.Collect(includeInactive))
            {
                if (go is T g) result.Add(g);
                foreach (var c in go.m_Components) if (c is T t) result.Add(t);
            }
            return result.ToArray();
        }
    }
}
