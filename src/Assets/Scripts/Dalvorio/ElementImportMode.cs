namespace Dalvorio
{
	/// <summary>
	/// How an element is turned into meshes (the native library's values follow this order).
	/// </summary>
	public enum ElementImportMode
	{
		Separate,
		CombineByLevelAndColor,
		Ignore
	}
}
