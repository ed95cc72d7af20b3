// Stand-in for Unity's UnityEditor.PrefabUtility and AssetDatabase (see README): the editor's asset store, in memory.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        // Stores a copy of the hierarchy (outside the scene) under its "Assets/....prefab" path and returns it.
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath) => SaveAsPrefabAsset(instanceRoot, assetPath, out _);

        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath, out bool success)
        {
            success = false;
            if (instanceRoot == null || assetPath == null || !assetPath.EndsWith(".prefab"))
            {
                Debug.LogError("Can't save prefab at '" + assetPath + "': the path must end in .prefab.");
                return null;
            }
            var copy = Serializer.CloneTemplate(instanceRoot, new Dictionary<UnityEngine.Object, UnityEngine.Object>(ReferenceEqualityComparer.Instance));
            copy.name = Path.GetFileNameWithoutExtension(assetPath);
            AssetDatabase.s_Assets[assetPath] = copy;
            success = true;
            return copy;
        }
    }

    public static class AssetDatabase
    {
        internal static readonly Dictionary<string, UnityEngine.Object> s_Assets = new Dictionary<string, UnityEngine.Object>();

        // T: the stored object's type, or a component type of a stored prefab's root.
        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object
        {
            if (assetPath == null || !s_Assets.TryGetValue(assetPath, out var asset) || asset == null) return null;
            return asset as T ?? (asset as GameObject)?.GetComponent<T>();
        }

        internal static void Clear() => s_Assets.Clear();
    }
}
