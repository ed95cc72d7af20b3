using System;
using System.Runtime.InteropServices;

namespace Dalvorio
{
	/// <summary>
	/// A level of a model file, as the native library hands it out.
	/// </summary>
	public class DalvorioLevelImportInfo
	{
		internal DalvorioLevelImportInfo( IntPtr level )
		{
			Name = Marshal.PtrToStringAnsi( DalvorioNative.dalvorioLevel_getName( level ) );
		}

		public string Name { get; private set; }
	}
}
