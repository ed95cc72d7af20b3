// Stand-in for Unity's UnityEngine.Mesh (see README): vertex data and bounds held in memory; no GPU, so it stays readable.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // The live arrays (the public properties hand out copies, as Unity does).
        internal Vector3[] m_vertices = new Vector3[0];
        internal int[] m_triangles = new int[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Vector4[] m_tangents = new Vector4[0];

        public Vector3[] vertices { get => Copy(m_vertices); set { m_vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => Copy(m_normals); set => m_normals = Copy(value); }
        public Vector2[] uv { get => Copy(m_uv); set => m_uv = Copy(value); }
        public Vector4[] tangents { get => Copy(m_tangents); set => m_tangents = Copy(value); }
        public int[] triangles { get => Copy(m_triangles); set => m_triangles = Copy(value); }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_vertices[0], max = min;
            foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Unity reorders data for the GPU and uploads it; nothing to do here, and the data stays readable.
        public void Optimize() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
    }
}
