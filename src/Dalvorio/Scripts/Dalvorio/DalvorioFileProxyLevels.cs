using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This editor component is the parent for all level groups in the scene.
/// </summary>
public class DalvorioFileProxyLevels : MonoBehaviour
{
    Dictionary<string, Transform> m_levelNameToParentMap;

    /// <summary>
    /// Provides this groups with DalvorioFileProxy context, and sets up the level-to-parent mapping.
    /// </summary>
    public void Initialize(DalvorioFileProxy fileProxy)
    {
        // The map is rebuilt from the current children, so existing groups are reused by name.
        // Dictionary.Add throws if two children share a name.
        m_levelNameToParentMap = new Dictionary<string, Transform>();
        for (int i = 0, n = transform.childCount; i < n; i++)
        {
            var levelGroup = transform.GetChild(i);
            m_levelNameToParentMap.Add(levelGroup.name, levelGroup);
        }
    }

    /// <summary>
    /// Find the level group for the given level, which is where we should start adding new elements
    /// for this level.
    /// </summary>
    public Transform FindLevelGroup(string level)
    {
        // Initialize must have run first; until then the map is null.
        Transform parent;
        if (m_levelNameToParentMap.TryGetValue(level, out parent))
        {
            return parent;
        }
        // A missing level gets a new group named after it, at the parent's origin, and is
        // registered so later elements reuse it.
        var go = new GameObject(level);
        parent = go.transform;
        parent.position = Vector3.zero;
        parent.SetParent(transform, false);
        m_levelNameToParentMap.Add(level, parent);
        return parent;
    }

    /// <summary>
    /// Sort the level groups to be alphabetical.
    /// </summary>
    public void SortLevelGroups()
    {
        var levelGroups = new List<GameObject>();
        for (int i = 0, n = transform.childCount; i < n; i++)
        {
            levelGroups.Add(transform.GetChild(i).gameObject);
        }

        // string.CompareTo uses the current culture, not the case-insensitive invariant order used
        // for the level list.
        levelGroups.Sort((go0, go1) => { return go0.name.CompareTo(go1.name); } );

        for (int i = 0, n = levelGroups.Count; i < n; i++)
        {
            // Assigning indices in ascending order leaves each group at its sorted position.
            levelGroups[i].transform.SetSiblingIndex(i);
        }
    }
}
