// Stand-in for Unity's UnityEngine.Resources (see README): prefabs (<name>.prefab, one component type a line) load as
// templates outside the scene; materials (<name>.mat) as a Material of that name. Loaded once per name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Material)) return Get(path, ".mat") as T;
            var go = Get(path, ".prefab") as GameObject;
            if (go == null || go is T) return go as T;
            return go.GetComponent<T>();
        }

        static Object Get(string path, string extension)
        {
            if (s_Loaded.TryGetValue(path + extension, out var o) && o != null) return o;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
            if (!File.Exists(file)) return null;
            string name = Path.GetFileName(path);
            if (extension == ".mat") o = new Material(name);
            else
            {
                var go = new GameObject(name, true);
                var listed = new HashSet<Component>(); // a line names a component that [RequireComponent] may have added already
                foreach (var line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length == 0) continue;
                    var type = FindType(line.Trim());
                    if (type == null) { Debug.LogError("Prefab " + path + ": unknown component type " + line.Trim()); continue; }
                    var c = go.m_Components.Find(x => x.GetType() == type && !listed.Contains(x)) ?? go.AddComponent(type);
                    listed.Add(c);
                }
                o = go;
            }
            return s_Loaded[path + extension] = o;
        }

        // A component type by simple (or full) name, across the loaded assemblies.
        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var found)) return found;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                        return s_Types[name] = t;
            }
            return null;
        }

        internal static void Clear() => s_Loaded.Clear();
    }
}
