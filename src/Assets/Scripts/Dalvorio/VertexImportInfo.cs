using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// One mesh vertex handed out by the native library; the tangent only when tangents are generated.
	/// </summary>
	public struct VertexImportInfo
	{
		public Vector3 m_vertex;
		public Vector3 m_normal;
		public Vector2 m_uv1;
		public Vector4? m_tangent;
	}
}
