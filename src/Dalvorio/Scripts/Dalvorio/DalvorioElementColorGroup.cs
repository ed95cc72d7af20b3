/*
 * Instantiates a Resources prefab as a colour-group scene element, parents it without moving it,
 * names it after its colour, and records the level and colour it groups. Through the element-info
 * interface it exposes only those two values and accepts only the Anything and Color criteria
 * types.
 */
using System;
using UnityEngine;

/// <summary>
/// DalvorioElementColorGroup is a scene element, but its mere presence in an element hierarchy
/// implies additional information about how a particular group of meshes is to be interpreted.
/// </summary>
[SelectionBase]
public class DalvorioElementColorGroup : DalvorioSceneElement, Dalvorio.IDalvorioElementInfo
{
    private const string OBJECT_FORMAT_STRING = "Dalvorio Color Group ({0})";
    private const string OBJECT_RESOURCE_NAME = "Dalvorio Color Group";

    public string        m_level;
    public Color32       m_color;

    public static DalvorioElementColorGroup Create(Transform parent, string level, Color32 color, DalvorioFileProxyOptions options)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(OBJECT_RESOURCE_NAME), Vector3.zero, Quaternion.identity);
        if (null == go)
        {
            return null;
        }

        go.transform.SetParent(parent, false);
        // The colour's string form goes into the name, so groups under one parent can be told
        // apart in the hierarchy.
        go.name = string.Format(OBJECT_FORMAT_STRING, color);

        DalvorioElementColorGroup colorGroup = go.GetComponent<DalvorioElementColorGroup>();
        colorGroup.m_level   = level;
        colorGroup.m_color   = color;

        // The layer enum is cast straight to a Unity layer index, so its values must match real
        // layers.
        go.layer = (int) options.m_layer;

        return colorGroup;
    }

    /// <summary>
    /// Only criteria that test colour, or that accept anything, apply here, because a group carries
    /// no class, cell or property data.
    /// </summary>
    public bool SupportsCriteriaType(Dalvorio.DalvorioCriteria.CriteriaType criteriaType)
    {
        return (criteriaType == Dalvorio.DalvorioCriteria.CriteriaType.Anything) || (criteriaType == Dalvorio.DalvorioCriteria.CriteriaType.Color); 
    }

    #region Dalvorio.IDalvorioElementInfo Members

    /// <summary>
    /// The remaining interface members return null or default because a colour group holds only a
    /// level and a colour.
    /// </summary>
    public string ItemDescription { get { return null; } }

    public string Level
    {
        get { return m_level; }
    }

    public Color32 Color
    {
        get { return m_color; }
    }

    public Dalvorio.DalvorioItemPropertyList ItemPropertyList
    {
        get { return null; }
    }

    public Dalvorio.DalvorioProvenanceInfo Provenance
    {
        get { return default(Dalvorio.DalvorioProvenanceInfo); }
    }

    public string ItemClass
    {
        get { return null; }
    }

    public string CellName
    {
        get { return null; }
    }

    #endregion
}
