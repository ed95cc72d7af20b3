/*
 * Holds the per-file Inspector settings read during element import: criteria mappings,
 * tessellation tolerances, double-sided and tangent choices, collider and layer defaults, static
 * flags, shadow casting, and filters by active view or by a volume. It has no behaviour of its
 * own. DalvorioElementMesh.Create reads m_layer and m_castShadows from it, and
 * DalvorioElementColorGroup.Create reads m_layer.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// DalvorioFileProxyOptions provides Inspector settings that control how elements in an i-model are 
/// imported and how they map onto Unity objects. This class must be a component of the same
/// GameObject as DalvorioFileProxy.
/// </summary>
public class DalvorioFileProxyOptions : MonoBehaviour
{
    [Header("Criteria Mappings")]
    [Tooltip("Controls how elements are converted to meshes based on the supplied criteria")]
    public DalvorioMeshOptionsMapping m_meshOptionsMapping;
    [Tooltip("Assigns materials based on the supplied criteria")]
    public DalvorioMaterialMapping m_materialMapping;
    [Tooltip("Replaces element geometry based on the supplied criteria")]
    public DalvorioGeometryMapping m_geometryMapping;
    [Tooltip("Assigns Unity GameObject properties based on the supplied criteria")]
    public DalvorioObjectOptionsMapping m_objectOptionsMapping;
    [Tooltip("Controls whether tangents are calculated for each mesh. Needed for normal mapping, but ar generally not otherwise required")]
    public bool m_calculateTangents;
    [Tooltip("Controls whether duplicated and reversed faces are generated for imported elements")]
    public Dalvorio.DoubleSidedMode m_doubleSidedMode;

    [Tooltip("Controls if colliders will be generated for imported elements, and if so, what type")]
    [Header("Object Options")]
    public Dalvorio.ColliderGenerationMode m_generateColliders;
    /// <summary>
    /// Create methods cast this enum directly to an int layer index.
    /// </summary>
    [Tooltip("The default layer for imported elements")]
    public Dalvorio.DalvorioLayer m_layer;

    [Header("Import Filters")]
    [Tooltip("Controls whether elements are ignored if not displayed in DalvorioFileProxy's active view")]
    public bool m_filterBasedOnActiveView = true;
    
    [Tooltip("If specified, only elements that intersect the bounds of the filter volume will be imported.")]
    public DalvorioFilterVolume m_filterVolume;
    
    [Header("Mesh Options")]
    [Tooltip("Default mode for importing elements from the i-model")]
    public Dalvorio.ElementImportMode m_elementImportMode = Dalvorio.ElementImportMode.Separate;
    /// <summary>
    /// 0.01 means a generated face may lie at most one centimetre from the true surface; smaller
    /// values give denser meshes.
    /// </summary>
    [Tooltip("Maximum distance in meters between the original element geometry and the mesh face that approximates it")]
    public float m_chordTolerance = 0.01f;
    /// <summary>
    /// In degrees; 30 lets adjacent face normals differ by up to 30 degrees from the surface they
    /// approximate.
    /// </summary>
    [Tooltip("Maximum deviation between the normal of the original element geometry and the mesh face that approximates it")]
    public float m_normalAngleTolerance = 30.0f;
    [Tooltip("Controls whether geometry that began as a mesh can be decimated when imported")]
    public bool m_allowDecimation = true;
    [Tooltip("Static flags that will be applied to all imported elements")]
    public Dalvorio.DalvorioStaticFlags m_staticFlags = Dalvorio.DalvorioStaticFlagsUtility.Default;
    /// <summary>
    /// Copied onto each MeshRenderer in DalvorioElementMesh.Create, so changing it affects only
    /// meshes created afterwards.
    /// </summary>
    [Tooltip("The default shadow casting mode for imported elements.")]
    public ShadowCastingMode m_castShadows = ShadowCastingMode.On;
}
