namespace Dalvorio
{
	/// <summary>
	/// Container for origin offset, a function of the DGN.
	/// </summary>
	[System.Serializable]
	public class GlobalOriginOffset
	{
		/// <summary>
		/// Offset in the X direction.
		/// </summary>
		public long m_x;

		/// <summary>
		/// Offset in the Y direction.
		/// </summary>
		public long m_y;

		/// <summary>
		/// Offset in the Z direction.
		/// </summary>
		public long m_z;
	}
}
