using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data component; it defines no methods of its own.
/// </summary>
public class DalvorioHUDMarkupDrawing : MonoBehaviour
{
    public List<Vector3> m_points;
    public List<Vector3> m_normals;

    public float m_lineWidth;
    public Material m_material;
}
