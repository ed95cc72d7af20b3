namespace Dalvorio
{
	/// <summary>
	/// The kind of collider generated for each imported mesh.
	/// </summary>
	public enum ColliderGenerationMode
	{
		None,
		Box,
		Mesh
	}
}
