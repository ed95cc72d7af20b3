/*
 * A write-only view of a native options handle: each setter forwards its value straight to the
 * native library, and nothing is stored on the managed side, so values cannot be read back. Enums
 * are passed as their int values, and bools as the shorts 1 or 0. The handle is only wrapped,
 * never freed here.
 */
using System;

namespace Dalvorio
{
	/// <summary>
	/// Mesh options of the native library for one element, or the session's defaults that each element starts from.
	/// </summary>
	public class DalvorioElementImportOptions
	{
		private readonly IntPtr m_options;

		internal DalvorioElementImportOptions( IntPtr options )
		{
			m_options = options;
		}

		public ElementImportMode ElementImportMode
		{
			// The cast passes the enum's position (Separate 0, CombineByLevelAndColor 1, Ignore
			// 2), so reordering the enum changes what the native side receives.
			set { DalvorioNative.dalvorioElementOptions_setElementImportMode( m_options, (int) value ); }
		}

		public DoubleSidedMode DoubleSidedMode
		{
			set { DalvorioNative.dalvorioElementOptions_setDoubleSidedMode( m_options, (int) value ); }
		}

		public bool GenerateTangents
		{
			// The native setter takes a short, so true becomes 1 and false 0.
			set { DalvorioNative.dalvorioElementOptions_setGenerateTangents( m_options, (short) ( value ? 1 : 0 ) ); }
		}

		public float ChordTolerance
		{
			set { DalvorioNative.dalvorioElementOptions_setChordTolerance( m_options, value ); }
		}

		public float NormalAngleTolerance
		{
			set { DalvorioNative.dalvorioElementOptions_setAngleTolerance( m_options, value ); }
		}

		public bool AllowDecimation
		{
			set { DalvorioNative.dalvorioElementOptions_setAllowDecimation( m_options, (short) ( value ? 1 : 0 ) ); }
		}
	}
}
