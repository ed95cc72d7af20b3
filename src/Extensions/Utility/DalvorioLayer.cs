/*
 * Wraps a layer index; Mask gives its bit, so index 3 yields 8.
 */
using System;

namespace Dalvorio
{
	[Serializable]
	public class DalvorioLayer
	{
		public int m_value;

		public int Mask
		{
			get { return 1 << m_value;}
		}

		public static implicit operator Int32(DalvorioLayer layer)
		{
			return layer.m_value;
		}
	}
}
