using UnityEngine;

/// <summary>
/// DalvorioFilterVolume contains information about a user-defined bounding volume that may be used
/// to control whether elements are imported during file proxy creation.
/// </summary>
public class DalvorioFilterVolume : MonoBehaviour
{
    private const string OBJECT_FORMAT_STRING = "Dalvorio Filter Volume";
    private const string OBJECT_RESOURCE_NAME = "Dalvorio Filter Volume";

    [SerializeField]
    private Bounds m_bounds;
    public Color m_gizmoColor;

    public static GameObject Create()
    {
        var go = Object.Instantiate(Resources.Load<GameObject>(OBJECT_RESOURCE_NAME), Vector3.zero, Quaternion.identity);
        if (null == go)
        {
            Dalvorio.DalvorioLogger.Error("Failed to create Dalvorio Filter Volume - could not load Dalvorio Filter Volume");
            return null;
        }

        go.name = OBJECT_FORMAT_STRING;

        return go;
    }


    public Bounds Bounds
    {
        get
        {
            // Only the transform's position is applied; rotation and scale are ignored, so the
            // volume stays axis-aligned. A centre of (0,1,0) on an object at (10,0,0) gives
            // (10,1,0).
            return new Bounds( m_bounds.center + this.transform.position, m_bounds.size );
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = m_gizmoColor;

        Bounds b = this.Bounds;
        // The filled and wire cubes are drawn together, so the edges stay visible when the gizmo
        // colour is translucent.
        Gizmos.DrawCube(b.center, b.size);
        Gizmos.DrawWireCube(b.center, b.size);

    }
}
