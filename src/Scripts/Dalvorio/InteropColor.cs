/*
 * Sequential layout keeps r, g, b, a in declaration order for interop; ToColor32 copies them into
 * a Color32.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
	[StructLayout( LayoutKind.Sequential )]
	public struct InteropColor
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32 ToColor32()
		{
			return new Color32( r, g, b, a );
		}
	}
}
