namespace Dalvorio
{
	/// <summary>
	/// Whether reversed copies of an element's faces are generated (the native library's values follow this order).
	/// </summary>
	public enum DoubleSidedMode
	{
		Auto,
		SingleSided,
		DoubleSided
	}
}
