using System;
using UnityEngine;

/// <summary>
/// DalvorioElementProxy is an empty GameObject that represents a set of meshes in an i-model. It
/// is a child of a DalvorioFileProxy object in the Unity scene.
/// 
/// DalvorioElementProxy GameObjects are very lightweight, containing only the data required to allow
/// querying for element properties. At editor time, this is usually sufficient for testing
/// material mappings, etc. without needing to generate meshes.
/// 
/// In order to retrieve mesh data for an element, its associated DalvorioFileProxy GameObject must
/// be active in the scene as a child of a DalvorioLoader GameObject, and meshes must be loaded into
/// memory by setting m_activeViewIndex to something other than -1. Meshes are then loaded into
/// new game objects parented to this DalvorioElementProxy, if any exist. To free up memory or
/// to completely refresh the DalvorioElementProxy's mesh, execute ClearChildMeshes() and
/// m_activeViewIndex to -1.
/// </summary>
[SelectionBase]
public class DalvorioElementProxy : DalvorioSceneElement, Dalvorio.IDalvorioElementInfo
{ 
    #region Public Static Members

    private const string OBJECT_FORMAT_STRING = "Dalvorio Element Proxy (ID: {0})";
    private const string OBJECT_RESOURCE_NAME = "Dalvorio Element Proxy";

    public DalvorioFileProxy       m_fileProxy;
    public long                m_elementId;
    public Dalvorio.DalvorioProvenanceInfo  m_provenance;

    public string                   m_level;
    public Color32                  m_color;
    public string                   m_cellName;
    public string                   m_itemClass;
    public string                   m_itemDescription;

    public Dalvorio.DalvorioItemPropertyList m_itemPropertyList = new Dalvorio.DalvorioItemPropertyList();

    public static DalvorioElementProxy Create(DalvorioFileProxy fileProxy, Transform parent, Dalvorio.DalvorioElementImportInfo info)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(OBJECT_RESOURCE_NAME), Vector3.zero, Quaternion.identity);
        if (null == go)
        {
            return null;
        }
        // The prefab has to carry a DalvorioElementProxy component for the fields below to be set.
        DalvorioElementProxy elementProxy = go.GetComponent<DalvorioElementProxy>();
        elementProxy.m_fileProxy = fileProxy;

        // worldPositionStays false keeps the proxy at its parent's origin.
        elementProxy.transform.SetParent(parent, false);
        // Provenance is set only here; SyncWithElementImportInfo does not refresh it.
        elementProxy.m_provenance = info.Provenance;

        // The layer is taken from the owning file proxy's options and must be a valid Unity layer.
        go.layer = (int) fileProxy.Options.m_layer;

        // Create and later refreshes go through the same sync, so the name and fields stay
        // consistent.
        elementProxy.SyncWithElementImportInfo(info);
        
        return elementProxy;
    }

    /// <summary>
    /// Updates all element properties that are determined during the element import traversal.
    /// </summary>
    public void SyncWithElementImportInfo(Dalvorio.DalvorioElementImportInfo info)
    {
        m_level = info.Level;
        m_color = info.Color;
        m_cellName = info.CellName;

        m_elementId = info.ElementId;
        // This must follow the id assignment. For example, id 42 gives "Dalvorio Element Proxy
        // (ID: 42)".
        name = string.Format(OBJECT_FORMAT_STRING, m_elementId);

        m_itemClass = info.ItemClass;
        m_itemDescription = info.ItemDescription;

        // The list reference from info replaces the field initializer's list, so a null here makes
        // ItemPropertyList null.
        m_itemPropertyList = info.ItemPropertyList;
    }

    /// <summary>
    /// Removes all child meshes from this element proxy.
    /// </summary>
    public void ClearChildMeshes()
    {
        Dalvorio.DalvorioUtility.DestroyChildrenOfType<DalvorioElementMesh>(this.transform);
    }
    #endregion

    // - Dalvorio.IDalvorioElementInfo --------------------------------------------------
    #region Dalvorio.IDalvorioElementInfo
    public bool SupportsCriteriaType(Dalvorio.DalvorioCriteria.CriteriaType criteriaType) { return true; } 

    public string ItemDescription { get { return m_itemDescription; } }

    public string Level { get { return m_level; } }

    public Dalvorio.DalvorioItemPropertyList ItemPropertyList { get { return m_itemPropertyList; } }

    public Color32 Color { get { return m_color; }  }

    public Dalvorio.DalvorioProvenanceInfo Provenance { get { return m_provenance; } }

    public string ItemClass { get { return m_itemClass; } }

    public string CellName { get { return m_cellName; } }

    #endregion
}
