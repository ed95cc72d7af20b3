/*
 * Copies one native view into read-only properties in the constructor; the handle is not kept. The
 * transform and lens getters fill local structs and values by reference, which are then converted
 * to Unity types. The native orthographic flag is a short and becomes a bool.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// A saved view of a model file: its name, camera placement (scene coordinates) and lens.
	/// </summary>
	public class DalvorioViewImportInfo
	{
		internal DalvorioViewImportInfo( IntPtr view )
		{
			InteropVector3 position = new InteropVector3(), forward = new InteropVector3(), up = new InteropVector3();
			short isOrthographic = 0;
			float orthographicSize = 0, fieldOfView = 0;

			DalvorioNative.dalvorioView_getTransform( view, ref position, ref forward, ref up );
			DalvorioNative.dalvorioView_getLensInfo( view, ref isOrthographic, ref orthographicSize, ref fieldOfView );

			Name = Marshal.PtrToStringAnsi( DalvorioNative.dalvorioView_getName( view ) );
			Position = position.ToVector3();
			Forward = forward.ToVector3();
			Up = up.ToVector3();
			// Any nonzero short counts as orthographic.
			IsOrthographic = isOrthographic != 0;
			OrthographicSize = orthographicSize;
			FieldOfView = fieldOfView;
		}

		public string Name { get; private set; }

		public Vector3 Position { get; private set; }

		public Vector3 Forward { get; private set; }

		public Vector3 Up { get; private set; }

		public bool IsOrthographic { get; private set; }

		public float OrthographicSize { get; private set; }

		public float FieldOfView { get; private set; }
	}
}
