using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvorio;
using UnityEngine;

/// <summary>
/// DalvorioFileProxy editor component holds metadata queried from an i-model, and provides
/// options for controlling the generation of Unity geometry, materials, and meshes. This
/// object should apear as a child of a DalvorioLoader GameObject in the Unity scene.
/// </summary>
[RequireComponent(typeof(DalvorioFileProxyOptions))]
public class DalvorioFileProxy : MonoBehaviour
{ 
    #region Public Static Members

    private const string OBJECT_FORMAT_STRING = "Dalvorio File Proxy ({0})";
    private const string OBJECT_RESOURCE_NAME = "Dalvorio File Proxy";
    public string m_sourceFileName;

    [Header("Metadata")]
    [MCEPopup("m_views", label = "Active View", callback = "OnActiveViewIndexChanged")]
    public int m_activeViewIndex;

    [MCEGridList]
    public List<string> m_levels;

    public DalvorioItemPropertyTable m_itemPropertyTable;

    [MCEGridList]
    public List<string> m_itemClasses;

    [Tooltip("Controls the shift of coordinates for imported geometry, necessary to keep " + 
        "them within Unity's operating range. Changing this value has no effect on geometry " +
        "that is already imported.")]
    [Header("Global Origin")]
    public GlobalOriginOffset m_offset;

    [HideInInspector]
    public List<string> m_views;

    [HideInInspector]
    public DalvorioElementColorManager m_elementColorManager;

    DalvorioFileProxyOptions m_options;
    DalvorioFileProxyLevels m_levelsParent;

    public static DalvorioFileProxy Create(String fileName, Func<string, float, bool> progressCallback)
    { 
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(OBJECT_RESOURCE_NAME), Vector3.zero, Quaternion.identity);
        if (null == go)
        {
            DalvorioLogger.Error("Could not create DalvorioFileProxy - failed to load DalvorioFileProxy prefab.");
            return null;
        }

        go.name = string.Format(OBJECT_FORMAT_STRING, Path.GetFileNameWithoutExtension(fileName));

        DalvorioFileProxy fileProxy = go.GetComponent<DalvorioFileProxy>();
        fileProxy.m_sourceFileName = fileName;
        
        DalvorioFileSession session = DalvorioFileSession.Create(fileProxy);
        if (session == null)
        {
            DalvorioLogger.Error("Could not create DalvorioFileProxy - failed to open " + fileName);
            UnityEngine.Object.DestroyImmediate(go);
            return null;
        }

        try
        {
            fileProxy.UpdateLevelTable( session );
            fileProxy.UpdateSavedViews( session );
            fileProxy.UpdateItemSchema( session, progressCallback );

			fileProxy.ActiveView = session.ActiveView;
            fileProxy.m_offset = session.GlobalOriginOffset;
        }
        finally
        {
            session.Dispose();
        }
        return fileProxy;
    }

    [MCEButton(new string[] { "Import Elements", "Clear Elements", "Reset Global Origin Offset" },
               new string[] { "ImportElements", "ClearElements", "ResetGlobalOriginOffset" }, width = 200, spaceBefore = true, spaceAfter = true, rowStart = true)]
    [Header("Tools")]
	[Space(3.0f)]
    public string m_updateButtonLabel = "Update File Proxy...";

    [MCEButton(new string[] { "Import Saved Views as Cameras", "Import Color Table", "Save Copy as Asset" },
               new string[] { "ImportSavedViewsAsCameras", "ImportColorTable", "SaveCopyAsAsset" }, width = 200, spaceAfter = true, rowEnd = true)]
    public string m_createButtonLabel = "Create from File Proxy...";

    /// <summary>
    /// Imports the elements of the source file under this proxy's level groups.
    /// </summary>
    public void ImportElements()
    {
        DalvorioElementImporter.ImportElementsFromFile(this, null);
    }

    /// <summary>
    /// Removes the imported level groups and their elements.
    /// </summary>
    public void ClearElements()
    {
        DestroyImmediate(LevelsParent.gameObject);
    }

    /// <summary>
    /// Takes the source file's own global origin shift again.
    /// </summary>
    public void ResetGlobalOriginOffset()
    {
        DalvorioFileSession session = OpenSession("reset the global origin offset");
        if (session == null)
        {
            return;
        }
        m_offset = session.GlobalOriginOffset;
        session.Dispose();
        DalvorioLogger.Info("Global origin offset reset to " + m_offset.m_x + ", " + m_offset.m_y + ", " + m_offset.m_z);
    }

    /// <summary>
    /// Creates a camera under this proxy for each saved view of the source file, with the view's placement and lens.
    /// </summary>
    public void ImportSavedViewsAsCameras()
    {
        DalvorioFileSession session = OpenSession("import saved views");
        if (session == null)
        {
            return;
        }
        session.GlobalOriginOffset = m_offset;
        session.ProcessViews(view =>
        {
            var go = new GameObject(view.Name);
            go.transform.SetParent(transform, false);
            go.transform.position = view.Position;
            go.transform.rotation = Quaternion.LookRotation(view.Forward, view.Up);
            var viewCamera = go.AddComponent<Camera>();
            viewCamera.orthographic = view.IsOrthographic;
            viewCamera.orthographicSize = view.OrthographicSize;
            viewCamera.fieldOfView = view.FieldOfView;
        });
        session.Dispose();
    }

    /// <summary>
    /// Creates a material for each colour of the source file's colour table.
    /// </summary>
    public void ImportColorTable()
    {
        DalvorioFileSession session = OpenSession("import the color table");
        if (session == null)
        {
            return;
        }
        var materials = new List<string>();
        session.ProcessColors(color => materials.Add(m_elementColorManager.GetMaterialForColor(color).name));
        session.Dispose();
        DalvorioLogger.Info("Imported the color table as materials: " + string.Join(", ", materials));
    }

    /// <summary>
    /// Saves a copy of this proxy's hierarchy as a prefab asset.
    /// </summary>
    public void SaveCopyAsAsset()
    {
#if UNITY_EDITOR
        string path = "Assets/" + name + ".prefab";
        UnityEditor.PrefabUtility.SaveAsPrefabAsset(gameObject, path);
        DalvorioLogger.Info("Saved a copy of " + name + " as " + path);
#endif
    }

    private DalvorioFileSession OpenSession(string purpose)
    {
        DalvorioFileSession session = DalvorioFileSession.Create(this);
        if (session == null)
        {
            DalvorioLogger.Error("Failed to " + purpose + " - could not open " + m_sourceFileName);
        }
        return session;
    }
    

    /// <summary>
    /// Returns the file proxy options associated with this DalvorioFileProxy.
    /// </summary>
    public DalvorioFileProxyOptions Options
    {
        get
        {
            if (null == m_options)
            {
                m_options = GetComponent<DalvorioFileProxyOptions>();
            }
            return m_options;   
        }
    }

    /// <summary>
    /// Returns a string containing the name of the current active i-model view
    /// </summary>
    public string ActiveView
    {
        get
        {
            if (m_activeViewIndex < 0 || m_activeViewIndex + 1 > m_views.Count)
            {
                return string.Empty;
            }
            return m_views[m_activeViewIndex];
        }
        set
        {
            var index = m_views.IndexOf(value);
            if (index == -1)
            {
                DalvorioLogger.Error("Failed to set ActiveView - could not find " + value);
                return;
            }
            m_activeViewIndex = index;
        }
    }

    /// <summary>
    /// Returns the levels manager object for this file proxy.
    /// </summary>
    public DalvorioFileProxyLevels LevelsParent
    {
        get
        {
            if (null != m_levelsParent) return m_levelsParent;
            
            for (int i = 0, n = transform.childCount; i < n; i++)
            {
                var child = transform.GetChild(i);
                m_levelsParent = child.GetComponent<DalvorioFileProxyLevels>();
                if (null != m_levelsParent) 
                    return m_levelsParent;
            }

            var go = new GameObject("Levels");
            go.transform.position = Vector3.zero;
            go.transform.SetParent(transform, false);
            m_levelsParent = go.AddComponent<DalvorioFileProxyLevels>();

            return m_levelsParent;
	    }	
	}

    /// <summary>
    /// Updates the level list for this file proxy.
    /// </summary>
    public void UpdateLevelTable(DalvorioFileSession session)
    {
        m_levels.Clear();
        session.ProcessLevels(OnProcessLevel);
    }

    void OnProcessLevel(DalvorioLevelImportInfo level)
    { 
        int index = m_levels.BinarySearch(level.Name, StringComparer.InvariantCultureIgnoreCase);
        if (index < 0) index = ~index;
        m_levels.Insert(index, level.Name );
    }

    /// <summary>
    /// Updates the saved views list for this file proxy.
    /// </summary>
    public void UpdateSavedViews(DalvorioFileSession session)
    {
        m_views.Clear();
        session.ProcessViews(OnProcessView);
        ActiveView = session.ActiveView;
    }

    void OnProcessView(DalvorioViewImportInfo viewInfo)
    {
        m_views.Add(viewInfo.Name);        
    }

    void OnItemSchemaClass(string primaryClass)
    {
        int index = m_itemClasses.BinarySearch(primaryClass, StringComparer.InvariantCultureIgnoreCase);
        if (index < 0) index = ~index;
        m_itemClasses.Insert(index, primaryClass );
    }

    void OnItemSchemaProperty(string category, string name)
    {
        m_itemPropertyTable.AddProperty(category, name);
    }

    /// <summary>
    /// Updates the item classes and property table for this file proxy.
    /// </summary>
    public void UpdateItemSchema( DalvorioFileSession session, Func<string, float, bool> progressCallback )
    {
        m_itemPropertyTable.Clear();
        m_itemClasses.Clear();
        session.ProcessItemSchemas(OnItemSchemaClass, OnItemSchemaProperty, progressCallback);
    }
    #endregion
}
