// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer, MeshFilter and LineRenderer (see README): what would be drawn, held as data.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        [System.NonSerialized] Material m_instance; // the copy that `material` made for this renderer

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial { get => m_Material; set => m_Material = value; }

        // As in Unity: the first read makes this renderer's own copy of the shared material and uses it from then on.
        public Material material
        {
            get
            {
                if (m_Material == null) return null;
                if (!ReferenceEquals(m_Material, m_instance))
                    m_Material = m_instance = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                return m_instance;
            }
            set => m_Material = value;
        }

        // World-space axis-aligned box around the mesh bounds.
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter == null ? null : filter.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 c = local.center, e = local.extents;
                var world = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(c + Vector3.Scale(e, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        // Unity makes an instance copy of a shared mesh here; nothing in the project depends on that copy.
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        [System.Obsolete("Use startWidth and endWidth instead.")]
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        public int positionCount
        {
            get => m_Positions.Count;
            set { while (m_Positions.Count < value) m_Positions.Add(Vector3.zero); if (value < m_Positions.Count) m_Positions.RemoveRange(value, m_Positions.Count - value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= positionCount) positionCount = index + 1;
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}
