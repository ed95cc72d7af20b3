/*
 * Sequential layout keeps x, y, z in declaration order for interop; ToVector3 copies them into a
 * Vector3.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
	[StructLayout( LayoutKind.Sequential )]
	public struct InteropVector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3 ToVector3()
		{
			return new Vector3( x, y, z );
		}
	}
}
