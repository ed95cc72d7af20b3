// Stand-in for Unity's serializer (see README): which fields are serialized, the defaults a new object gets,
// and Instantiate's copy of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Defaults and copies stop below this depth, and Copy gives null past it. Unity's
        /// serializer limit is 10 levels, so deep nesting is cut off earlier here than in Unity.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Types = new Dictionary<Type, bool>();

        // Stand-in types (the engine and add-on stand-ins) keep their state in plain private fields: all of them, readonly
        // included, count as serialized (unless [NonSerialized]), as the real engine's native state would.
        static bool IsStandIn(Assembly a) => a == typeof(Object).Assembly || a.GetName().Name is "TouchScript" or "Tacticsoft";

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);

        // Serialized fields: public or [SerializeField], not [NonSerialized], not static/readonly/const, of a serializable type
        // (lists, arrays, [Serializable] classes, value types, strings, UnityEngine.Objects; no interfaces, delegates, dictionaries).
        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var result)) return result;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                bool standIn = IsStandIn(t.Assembly);
                foreach (var f in t.GetFields(Declared))
                    if ((standIn || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                        l.Add(f);
            }
            return s_Fields[type] = l.ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t)
        {
            if (s_Types.TryGetValue(t, out var r)) return r;
            s_Types[t] = false;
            // Besides its own types, Unity serializes only [Serializable] structs and no nested
            // arrays or lists. This stub accepts every value type, and arrays or lists whose
            // elements are themselves arrays or lists.
            if (t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) r = false;
            else if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) r = true;
            else if (t.IsArray) r = t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            else if (IsList(t)) r = IsSerializable(t.GetGenericArguments()[0]);
            else r = IsPlainSerializable(t);
            return s_Types[t] = r;
        }

        // A [Serializable] plain class, copied by value.
        static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        static object New(Type t)
        {
            try
            {
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        // Unity's defaults when it loads an object: null lists, arrays and [Serializable] class fields become empty instances.
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > MaxDepth) return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                if (t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                    f.SetValue(obj, v);
                }
                if (IsPlainSerializable(t)) ApplyDefaults(v, depth + 1);
            }
        }

        static void Callback(object o, bool before)
        {
            if (!(o is ISerializationCallbackReceiver r)) return;
            try { if (before) r.OnBeforeSerialize(); else r.OnAfterDeserialize(); }
            catch (Exception e) { Debug.LogException(e, o as Object); }
        }

        // Copies the serialized fields of src into dst; references to objects of the clone (map) point at their copies.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            Callback(src, true);
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
            Callback(dst, false);
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var c) ? c : o;
            if (depth > MaxDepth) return null;
            if (v is Array a)
            {
                var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (v is IList list && IsList(v.GetType()))
            {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) r.Add(Copy(e, map, depth + 1));
                return r;
            }
            var copy = New(v.GetType());
            if (copy != null) CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        // A copy of a hierarchy outside the scene (a template): same structure, components, serialized state.
        internal static GameObject CloneTemplate(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<Component>();
            var root = CloneTree(src, map, pairs);
            foreach (var c in pairs)
            {
                CopyFields(c, map[c], map, 0);
                ApplyDefaults(map[c]);
            }
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, m_ActiveSelf = src.m_ActiveSelf };
            var st = src.m_Transform;
            if (st.GetType() != typeof(Transform)) go.ReplaceTransform(st.GetType());
            var t = go.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            map[src] = go; map[st] = t;
            pairs.Add(st);
            foreach (var c in src.m_Components)
            {
                if (c == st) continue;
                var n = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add(c);
            }
            foreach (var child in st.m_Children)
            {
                var cg = CloneTree(child.m_GameObject, map, pairs);
                cg.m_Transform.m_Parent = t;
                cg.m_Template = false;
                t.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        // Object.Instantiate: the clone goes into the scene, and its messages (play mode) come once it is whole.
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject go;
            SceneState.suppress++;
            try
            {
                go = CloneTemplate(src, map);
                go.name = src.name + "(Clone)";
                var t = go.m_Transform;
                if (parent != null && worldStays)
                {
                    t.localPosition = src.m_Transform.position; t.localRotation = src.m_Transform.rotation; t.localScale = src.m_Transform.lossyScale;
                }
                if (parent != null) t.SetParent(parent, worldStays);
                else { go.m_Template = false; SceneState.roots.Add(t); }
                if (position != null) { t.position = position.Value; t.rotation = rotation; }
            }
            finally { SceneState.suppress--; }
            SceneState.Activate(go);
            return map[original];
        }

        // Instantiate of an asset (material, mesh, ScriptableObject): its copy constructor, else a field copy.
        static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            var ctor = type.GetConstructor(new[] { type });
            var clone = ctor != null ? (Object)ctor.Invoke(new object[] { original }) : (Object)New(type);
            if (ctor == null) CopyFields(original, clone, null, 0);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject) { SceneState.Send(clone, "Awake"); SceneState.Send(clone, "OnEnable"); }
            return clone;
        }
    }
}
