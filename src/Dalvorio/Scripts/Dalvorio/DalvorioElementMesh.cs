/*
 * Builds mesh elements from a Resources prefab that carries a MeshFilter and MeshRenderer. Each
 * element takes its layer and shadow mode from the file proxy options. The element's collider can
 * be switched between a mesh collider and a box collider: each generate method first removes the
 * other kind, and DestroyColliders removes both.
 */
using UnityEngine;
using Dalvorio;

/// <summary>
/// DalvorioElementMesh is a scene element containing renderable mesh data.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DalvorioElementMesh : MonoBehaviour
{
    private const string OBJECT_FORMAT_STRING = "Dalvorio Element Mesh";
    private const string OBJECT_RESOURCE_NAME = "Dalvorio Element Mesh";

    public static DalvorioElementMesh Create(Transform parentTransform, DalvorioFileProxyOptions options)
    {
        var go = Object.Instantiate(Resources.Load<GameObject>(OBJECT_RESOURCE_NAME), Vector3.zero, Quaternion.identity);
        if (null == go)
        {
            DalvorioLogger.Error("Failed to create DalvorioElementMesh - could not load Dalvorio Element Mesh");
            return null;
        }

        // Passing false keeps the prefab's zero local position, so the mesh sits at its parent's
        // origin.
        go.transform.SetParent(parentTransform, false);
        go.name = OBJECT_FORMAT_STRING;
        go.layer = (int) options.m_layer;

        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        meshRenderer.shadowCastingMode = options.m_castShadows;

        // Returns null if the prefab lacks this component.
        return go.GetComponent<DalvorioElementMesh>();
    }

    /// <summary>
    /// Generates a new mesh collider. The shape of the collider mirrors the mesh.
    /// </summary>
    public void GenerateMeshCollider()
    {
        BoxCollider boxCollider = GetComponent<BoxCollider>();
        if (null != boxCollider)
        {
            // DestroyImmediate removes the box at once rather than at the end of the frame, so the
            // mesh collider added below does not coexist with it.
            Object.DestroyImmediate(boxCollider);
        }

        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (null == meshCollider)
        {
            meshCollider = gameObject.AddComponent<MeshCollider>();
        }

        // The collider refers to the filter's shared mesh, so it follows whatever geometry that
        // mesh holds.
        meshCollider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        // A non-convex collider follows concave shapes exactly instead of wrapping them in a hull.
        meshCollider.convex = false;
        meshCollider.isTrigger = false;
    }

    /// <summary>
    /// Generates a new box collider based on the bounds of this element's mesh.
    /// </summary>
    public void GenerateBoxCollider()
    {
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (null != meshCollider)
        {
            Object.DestroyImmediate(meshCollider);
        }

        BoxCollider boxCollider = GetComponent<BoxCollider>();
        if (null == boxCollider)
        {
            boxCollider = gameObject.AddComponent<BoxCollider>();
        }

        // Size is the full extent of the mesh's local bounds; for example, vertices spanning -1 to
        // 3 on x give a box 4 units wide.
        boxCollider.size = GetComponent<MeshFilter>().sharedMesh.bounds.size;
        boxCollider.isTrigger = false;
    }

    /// <summary>
    /// Removes any collider managed by DalvorioElementMesh, if present.
    /// </summary>
    public void DestroyColliders()
    {
        BoxCollider boxCollider = GetComponent<BoxCollider>();
        if (null != boxCollider)
        {
            Object.DestroyImmediate(boxCollider);
        }

        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (null != meshCollider)
        {
            Object.DestroyImmediate(meshCollider);
        }
    }    

}
