/*
 * Reads one native element into read-only properties, all in the constructor, so the element
 * handle is not kept. The id, centre, colour, provenance, level and cell name come from direct
 * getters. The item class, description and properties arrive through two callbacks that the native
 * processECInstanceData call makes while it runs. The property callback adds to ItemPropertyList,
 * so that list is created before the call.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// The properties of an element that the native library is processing, read when the library hands it out.
	/// </summary>
	public class DalvorioElementImportInfo : IDalvorioElementInfo
	{
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void ItemClassCallback( IntPtr itemClass, IntPtr description );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void ItemPropertyCallback( IntPtr category, IntPtr name, IntPtr value );

		internal DalvorioElementImportInfo( IntPtr element )
		{
			long id = 0, provenanceFileId = 0, provenanceElementId = 0;
			var center = new InteropVector3();
			var color = new InteropColor();

			DalvorioNative.dalvorioElement_getID( element, ref id );
			DalvorioNative.dalvorioElement_getCenter( element, ref center );
			DalvorioNative.dalvorioElement_getColor( element, ref color );
			DalvorioNative.dalvorioElement_getProvenance( element, ref provenanceFileId, ref provenanceElementId );

			ElementId = id;
			ElementCenter = center.ToVector3();
			Color = color.ToColor32();
			Provenance = new DalvorioProvenanceInfo( provenanceFileId, provenanceElementId );
			Level = Marshal.PtrToStringAnsi( DalvorioNative.dalvorioElement_getLevelName( element ) );
			CellName = Marshal.PtrToStringAnsi( DalvorioNative.dalvorioElement_getCellName( element ) );
			// This list must exist before processECInstanceData, because the property callback
			// adds every property it reports to it.
			ItemPropertyList = new DalvorioItemPropertyList();

			// DelegateInteropPointerHelper turns the delegate into a pointer the native side can
			// call; if the class callback is never called, ItemClass and ItemDescription stay
			// null.
			var classCallback = new DelegateInteropPointerHelper( new ItemClassCallback( ( itemClass, description ) =>
			{
				ItemClass = Marshal.PtrToStringAnsi( itemClass );
				ItemDescription = Marshal.PtrToStringAnsi( description );
			} ) );
			var propertyCallback = new DelegateInteropPointerHelper( new ItemPropertyCallback( ( category, name, value ) =>
				ItemPropertyList.AddProperty( Marshal.PtrToStringAnsi( category ), Marshal.PtrToStringAnsi( name ), Marshal.PtrToStringAnsi( value ) ) ) );
			DalvorioNative.dalvorioElement_processECInstanceData( element, classCallback.m_interopPointer, propertyCallback.m_interopPointer );
			// Keeps both helpers reachable until the native call has returned, so the garbage
			// collector cannot free a delegate that native code may still call.
			GC.KeepAlive( classCallback );
			GC.KeepAlive( propertyCallback );
		}

		public long ElementId { get; private set; }

		/// <summary>
		/// The centre of the element's range, in scene coordinates (less the global origin offset).
		/// </summary>
		public Vector3 ElementCenter { get; private set; }

		/// <summary>
		/// Every criteria type is reported as supported, whatever is passed.
		/// </summary>
		public bool SupportsCriteriaType( DalvorioCriteria.CriteriaType criteriaType )
		{
			return true;
		}

		public string ItemDescription { get; private set; }

		public string Level { get; private set; }

		public Color32 Color { get; private set; }

		public DalvorioItemPropertyList ItemPropertyList { get; private set; }

		public DalvorioProvenanceInfo Provenance { get; private set; }

		public string ItemClass { get; private set; }

		public string CellName { get; private set; }
	}
}
