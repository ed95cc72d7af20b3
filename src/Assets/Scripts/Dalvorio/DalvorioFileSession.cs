/*
 * Owns a native file-session handle: Create opens it, Dispose destroys it, and after that Handle
 * throws ObjectDisposedException on every native call. Each Process and Import method wraps its
 * managed callbacks with Pin and runs the native call through CallNative. CallNative installs a
 * progress callback, releases every pinned delegate afterwards, and rethrows the first exception
 * that a callback raised. Import also registers the element callbacks before processing and clears
 * them in a finally. m_liveCallbacks and m_callbackException are per-session state that each
 * CallNative run resets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// A model file opened by the native library: its levels, views, colours and item schema, the import
	/// settings (active view, global origin, view filter, default element options) and the import of its elements.
	/// </summary>
	public class DalvorioFileSession : IDisposable
	{
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void HandleCallback( IntPtr handle );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void ColorCallback( ref InteropColor color );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void SchemaClassCallback( IntPtr itemClass );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void SchemaPropertyCallback( IntPtr category, IntPtr name );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate int ProgressCallback( IntPtr message, float fraction );
		/// <summary>
		/// importMode is passed by reference so the importer's choice can be written back for the
		/// native side to use.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void RangeCallback( IntPtr element, ref InteropVector3 rangeMin, ref InteropVector3 rangeMax, ref int importMode );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void SymbologyCallback( IntPtr element, IntPtr options );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void BeginCombinedCallback( IntPtr level, ref InteropColor color );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void EndCombinedCallback();
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void VertexCallback( ref InteropVector3 position, ref InteropVector3 normal, float u, float v, IntPtr tangent );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )] private delegate void IndicesCallback( IntPtr indices, int count );

		/// <summary>
		/// Zero once Dispose has run; Handle checks this.
		/// </summary>
		private IntPtr m_session;
		/// <summary>
		/// Built on first use of DefaultElementOptions, then reused.
		/// </summary>
		private DalvorioElementImportOptions m_defaultOptions;

		// the delegates handed to the native side, kept alive until the native call that uses them returns
		private readonly List<DelegateInteropPointerHelper> m_liveCallbacks = new List<DelegateInteropPointerHelper>();
		/// <summary>
		/// Holds the first exception raised by a callback during the current native call, or null.
		/// </summary>
		private ExceptionDispatchInfo m_callbackException;

		private DalvorioFileSession( IntPtr session )
		{
			m_session = session;
		}

		/// <summary>
		/// Opens the file proxy's source file; null if the native library can't read it (it logs why).
		/// The proxy's chosen active view, if it has one, becomes the session's (the proxy reads it back).
		/// </summary>
		public static DalvorioFileSession Create( DalvorioFileProxy fileProxy )
		{
			var handle = DalvorioNative.dalvorioSession_createFileSession( fileProxy.m_sourceFileName );
			// The native library returns a zero handle when it cannot open the file.
			if ( handle == IntPtr.Zero )
			{
				return null;
			}

			var session = new DalvorioFileSession( handle );
			// The proxy's active view is only applied when the proxy already lists views.
			if ( fileProxy.m_views != null && fileProxy.m_views.Count > 0 )
			{
				session.ActiveView = fileProxy.ActiveView;
			}
			return session;
		}

		public void Dispose()
		{
			// A second Dispose skips the destroy call because the handle is already zero.
			if ( m_session != IntPtr.Zero )
			{
				DalvorioNative.dalvorioSession_destroyFileSession( m_session );
				m_session = IntPtr.Zero;
			}
			m_liveCallbacks.Clear();
		}

		private IntPtr Handle
		{
			get
			{
				if ( m_session == IntPtr.Zero )
				{
					throw new ObjectDisposedException( nameof( DalvorioFileSession ) );
				}
				return m_session;
			}
		}

		public string ActiveView
		{
			get { return Marshal.PtrToStringAnsi( DalvorioNative.dalvorioSession_getActiveView( Handle ) ); }
			// Null is sent as an empty string.
			set { DalvorioNative.dalvorioSession_setActiveView( Handle, value ?? string.Empty ); }
		}

		public GlobalOriginOffset GlobalOriginOffset
		{
			get
			{
				var offset = new GlobalOriginOffset();
				// The native getter writes the three shifts straight into the new offset's fields.
				DalvorioNative.dalvorioSession_getGlobalOriginShift( Handle, ref offset.m_x, ref offset.m_y, ref offset.m_z );
				return offset;
			}
			set
			{
				// A null value is ignored and the current shift stays.
				if ( value != null )
				{
					DalvorioNative.dalvorioSession_setGlobalOriginShift( Handle, value.m_x, value.m_y, value.m_z );
				}
			}
		}

		public bool FilterBasedOnActiveView
		{
			set { DalvorioNative.dalvorioSession_setFilterBasedOnActiveView( Handle, (short) ( value ? 1 : 0 ) ); }
		}

		/// <summary>
		/// The options every element starts from; the symbology callback gets a copy of them per element.
		/// </summary>
		public DalvorioElementImportOptions DefaultElementOptions
		{
			get
			{
				// Wraps the native pointer once; later reads return the same wrapper.
				if ( m_defaultOptions == null )
				{
					m_defaultOptions = new DalvorioElementImportOptions( DalvorioNative.dalvorioSession_getDefaultElementOptions( Handle ) );
				}
				return m_defaultOptions;
			}
		}

		public void ProcessLevels( Action<DalvorioLevelImportInfo> levelCallback )
		{
			// Each level handle is read into a DalvorioLevelImportInfo during the callback;
			// without a progress callback, only a callback exception can cancel.
			var levelCb = Pin( new HandleCallback( level => Guard( () => levelCallback( new DalvorioLevelImportInfo( level ) ) ) ) );
			CallNative( null, () => DalvorioNative.dalvorioSession_processLevels( Handle, levelCb ) );
		}

		public void ProcessViews( Action<DalvorioViewImportInfo> viewCallback )
		{
			var viewCb = Pin( new HandleCallback( view => Guard( () => viewCallback( new DalvorioViewImportInfo( view ) ) ) ) );
			CallNative( null, () => DalvorioNative.dalvorioSession_processViews( Handle, viewCb ) );
		}

		public void ProcessColors( Action<Color32> colorCallback )
		{
			// A ref parameter cannot be used inside a lambda, so the colour is converted before
			// Guard captures it.
			var colorCb = Pin( new ColorCallback( ( ref InteropColor color ) =>
			{
				var managedColor = color.ToColor32();
				Guard( () => colorCallback( managedColor ) );
			} ) );
			CallNative( null, () => DalvorioNative.dalvorioSession_processColors( Handle, colorCb ) );
		}

		public void ProcessItemSchemas( Action<string> classCallback, Action<string, string> propertyCallback, Func<string, float, bool> progressCallback )
		{
			var classCb = Pin( new SchemaClassCallback( itemClass => Guard( () => classCallback( Marshal.PtrToStringAnsi( itemClass ) ) ) ) );
			var propertyCb = Pin( new SchemaPropertyCallback( ( category, name ) =>
				Guard( () => propertyCallback( Marshal.PtrToStringAnsi( category ), Marshal.PtrToStringAnsi( name ) ) ) ) );
			// The progress callback here can cancel the schema pass by answering true.
			CallNative( progressCallback, () => DalvorioNative.dalvorioSession_processECSchemas( Handle, classCb, propertyCb ) );
		}

		/// <summary>
		/// Returns the id of the element with the given provenance, or 0 if there is none.
		/// </summary>
		public long GetElementIdFromProvenance( long fileId, long elementId )
		{
			// Stays 0 when the native side finds no element with that provenance.
			long id = 0;
			DalvorioNative.dalvorioSession_getElementIdFromProvenance( Handle, ref id, fileId, elementId );
			return id;
		}

		public void ImportAllElements( DalvorioElementImporter importer, Func<string, float, bool> progressCallback )
		{
			Import( importer, progressCallback, session => DalvorioNative.dalvorioSession_processAllElements( session ) );
		}

		public void ImportElement( DalvorioElementImporter importer, long elementId, Func<string, float, bool> progressCallback )
		{
			Import( importer, progressCallback, session => DalvorioNative.dalvorioSession_processElement( session, elementId ) );
		}

		private void Import( DalvorioElementImporter importer, Func<string, float, bool> progressCallback, Action<IntPtr> process )
		{
			// Read once, so Import fails with ObjectDisposedException before any callback is set
			// if the session was disposed.
			var session = Handle;
			DalvorioNative.dalvorioSession_setElementCallbacks( session,
				Pin( new RangeCallback( ( IntPtr element, ref InteropVector3 rangeMin, ref InteropVector3 rangeMax, ref int importMode ) =>
				{
					// The range becomes a Bounds with centre (min+max)/2 and size max-min; for
					// example, min (0,0,0) and max (2,4,6) give centre (1,2,3) and size (2,4,6).
					Vector3 min = rangeMin.ToVector3(), max = rangeMax.ToVector3();
					var mode = (ElementImportMode) importMode;
					Guard( () => importer.OnElementRange( new Bounds( ( min + max ) * 0.5f, max - min ), ref mode ) );
					// If Guard skipped the importer because an earlier callback threw, mode is
					// unchanged and the native value is written back as it came.
					importMode = (int) mode;
				} ) ),
				Pin( new SymbologyCallback( ( element, options ) =>
					Guard( () => importer.OnElementSymbology( new DalvorioElementImportInfo( element ), new DalvorioElementImportOptions( options ) ) ) ) ),
				Pin( new HandleCallback( element => Guard( () => importer.OnBeginElement( new DalvorioElementImportInfo( element ) ) ) ) ),
				Pin( new HandleCallback( element => Guard( importer.OnEndElement ) ) ),
				Pin( new BeginCombinedCallback( ( IntPtr level, ref InteropColor color ) =>
				{
					// Copied before the lambda because a ref parameter cannot be captured.
					var managedColor = color.ToColor32();
					Guard( () => importer.OnBeginCombinedElements( Marshal.PtrToStringAnsi( level ), managedColor ) );
				} ) ),
				Pin( new EndCombinedCallback( () => Guard( importer.OnEndCombinedElements ) ) ),
				Pin( new VertexCallback( ( ref InteropVector3 position, ref InteropVector3 normal, float u, float v, IntPtr tangent ) =>
				{
					// uv1 takes the u and v values; m_tangent stays null unless the native side
					// passes a tangent pointer.
					var vertex = new VertexImportInfo { m_vertex = position.ToVector3(), m_normal = normal.ToVector3(), m_uv1 = new Vector2( u, v ) };
					if ( tangent != IntPtr.Zero )
					{
						// The tangent is read as four consecutive floats, in x, y, z, w order.
						var t = new float[4];
						Marshal.Copy( tangent, t, 0, 4 );
						vertex.m_tangent = new Vector4( t[0], t[1], t[2], t[3] );
					}
					Guard( () => importer.OnMeshVertex( vertex ) );
				} ) ),
				Pin( new IndicesCallback( ( indices, count ) =>
				{
					// A count of 0 gives an empty array and skips the copy.
					var managedIndices = new int[count];
					if ( count > 0 )
					{
						Marshal.Copy( indices, managedIndices, 0, count );
					}
					Guard( () => importer.OnMeshIndices( managedIndices ) );
				} ) ) );

			// The element callbacks are cleared in an inner finally, so they are removed even if
			// processing throws, and before CallNative releases the pinned delegates.
			CallNative( progressCallback, () =>
			{
				try
				{
					process( session );
				}
				finally
				{
					DalvorioNative.dalvorioSession_clearElementCallbacks( session );
				}
			} );
		}

		/// <summary>
		/// Keeps the helper in m_liveCallbacks so the delegate stays alive until CallNative clears
		/// the list, and returns the pointer to hand to native code.
		/// </summary>
		private IntPtr Pin( Delegate callback )
		{
			var helper = new DelegateInteropPointerHelper( callback );
			m_liveCallbacks.Add( helper );
			return helper.m_interopPointer;
		}

		// Runs a native call that calls back into the pinned delegates, with the progress callback set (a true
		// answer cancels), then lets the delegates go. An exception can't cross the native frames: a callback's
		// exception cancels the processing, the callbacks after it are skipped, and it is rethrown here.
		private void CallNative( Func<string, float, bool> progressCallback, Action nativeCall )
		{
			var session = Handle;
			DalvorioNative.dalvorioSession_setProgressCallback( session, Pin( new ProgressCallback( ( message, fraction ) =>
			{
				var cancel = false;
				if ( progressCallback != null )
				{
					Guard( () => cancel = progressCallback( Marshal.PtrToStringAnsi( message ), fraction ) );
				}
				// Answers 1 when the caller cancels or a callback has already thrown, so the first
				// exception also stops the processing.
				return cancel || m_callbackException != null ? 1 : 0;
			} ) ) );

			// Reset before the call so an exception from an earlier run cannot cancel this one.
			m_callbackException = null;
			try
			{
				nativeCall();
			}
			finally
			{
				// The progress callback is removed before the pinned delegates are released.
				DalvorioNative.dalvorioSession_clearProgressCallback( session );
				m_liveCallbacks.Clear();
			}

			var exception = m_callbackException;
			m_callbackException = null;
			// ExceptionDispatchInfo.Throw rethrows with the callback's original stack trace.
			exception?.Throw();
		}

		private void Guard( Action callback )
		{
			if ( m_callbackException != null )
			{
				return;
			}
			try
			{
				callback();
			}
			catch ( Exception e )
			{
				// Only the first exception is kept, because Guard returns early once one is
				// stored.
				m_callbackException = ExceptionDispatchInfo.Capture( e );
			}
		}
	}
}
