namespace Dalvorio
{
	/// <summary>
	/// Static flags applied to imported elements.
	/// </summary>
	[System.Flags]
	public enum DalvorioStaticFlags
	{
		LightmapStatic = 1 << 0,
		OccluderStatic = 1 << 1,
		BatchingStatic = 1 << 2,
		NavigationStatic = 1 << 3,
		OccludeeStatic = 1 << 4,
		OffMeshLinkGeneration = 1 << 5,
		ReflectionProbeStatic = 1 << 6
	}
}
