/*
 * Builds Unity scene objects from a file read through a DalvorioFileSession. A static entry point
 * creates an importer, prepares a session from the file proxy's options, and hands the importer to
 * the session. The importer's public On* methods then take per-element events. OnBeginElement or
 * OnBeginCombinedElements sets the current parent, color and mapped material, OnMeshVertex fills
 * shared vertex buffers, and OnMeshIndices turns those buffers into a mesh under that parent.
 * After the session is disposed, PostProcessImport sorts level groups and applies any geometry and
 * object-option mappings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// Imports elements from an DalvorioFileProxy, instantiating element and level proxy classes as 
	/// needed.
	/// </summary>
	public class DalvorioElementImporter
	{
		private DalvorioElementImporter( DalvorioFileProxy sourceFile)
		{
			m_sourceFile = sourceFile;
			m_trackForUndo = false;

			m_vertices = new List<Vector3>();
			m_normals = new List<Vector3>();
			m_uv1 = new List<Vector2>();
			m_tangents = new List<Vector4>();
		}

	    /// <summary>
	    /// Returns false only when the session cannot be opened. Otherwise it imports everything,
	    /// disposes the session, and then post-processes.
	    /// </summary>
	    public static bool ImportElementsFromFile( DalvorioFileProxy file, Func<string, float, bool> progressCallback )
	    {
		    var importer = new DalvorioElementImporter( file );

			var session = importer.InitializeSessionForImport( progressCallback );
			if ( session == null )
			{
				return false;
			}
						
			session.ImportAllElements( importer, progressCallback );

			session.Dispose();

			importer.PostProcessImport();
			
			return true;
	    }
		
		/// <summary>
		/// Imports only the listed provenances, turning each file and element pair into a session
		/// element id. Pairs that resolve to 0 are skipped. Undo tracking is switched on only after
		/// the session opens.
		/// </summary>
		public static bool ImportElementListFromFile( DalvorioFileProxy file, HashSet<DalvorioProvenanceInfo> provenanceList, Func<string, float, bool> progressCallback )
		{
			var importer = new DalvorioElementImporter( file );

			var session = importer.InitializeSessionForImport( progressCallback );
			if ( session == null )
			{
				return false;
			}

			importer.m_trackForUndo = true;

			foreach ( var provenance in provenanceList )
			{
				var elementId = session.GetElementIdFromProvenance( provenance.m_fileId, provenance.m_elementId );
				if ( elementId == 0 )
				{
					continue;
				}

				session.ImportElement( importer, elementId, progressCallback );
			}

			session.Dispose();

			importer.PostProcessImport();

			return true;
	    }
		
		/// <summary>
		/// Level table, saved views and item schema are refreshed from the session before the
		/// import options are copied onto it, and LevelsParent is initialized last. Logs and
		/// returns null when no session can be created.
		/// </summary>
		private DalvorioFileSession InitializeSessionForImport( Func<string, float, bool> progressCallback )
		{
			var session = DalvorioFileSession.Create( m_sourceFile );
			if ( session == null )
			{
				DalvorioLogger.Error( "Failed to import elements - could not open " + m_sourceFile.m_sourceFileName );
				return null;
			}

			m_sourceFile.UpdateLevelTable( session );

			m_sourceFile.UpdateSavedViews( session );
			m_sourceFile.UpdateItemSchema( session, progressCallback );

			session.DefaultElementOptions.ElementImportMode = m_sourceFile.Options.m_elementImportMode;
			session.DefaultElementOptions.DoubleSidedMode = m_sourceFile.Options.m_doubleSidedMode;
			session.DefaultElementOptions.GenerateTangents = m_sourceFile.Options.m_calculateTangents;
			session.DefaultElementOptions.ChordTolerance = m_sourceFile.Options.m_chordTolerance;
			session.DefaultElementOptions.NormalAngleTolerance = m_sourceFile.Options.m_normalAngleTolerance;
			session.DefaultElementOptions.AllowDecimation = m_sourceFile.Options.m_allowDecimation;

			session.GlobalOriginOffset = m_sourceFile.m_offset;

			session.ActiveView = m_sourceFile.ActiveView;
			session.FilterBasedOnActiveView = m_sourceFile.Options.m_filterBasedOnActiveView;

			m_sourceFile.LevelsParent.Initialize( m_sourceFile );

			return session;
		}

		/// <summary>
		/// Runs after the session is disposed, so it only works on objects already created under
		/// the file proxy.
		/// </summary>
		private void PostProcessImport()
		{
			m_sourceFile.LevelsParent.SortLevelGroups();

			if ( null != m_sourceFile.Options.m_geometryMapping )
			{
				m_sourceFile.Options.m_geometryMapping.FindAndReplaceGeometry( m_sourceFile );
			}

			if ( null != m_sourceFile.Options.m_objectOptionsMapping )
			{
				m_sourceFile.Options.m_objectOptionsMapping.ApplyMappingToElements( m_sourceFile.transform, false );
			}
		}

		/// <summary>
		/// Leaves the mode unchanged when there is no filter volume or its bounds overlap the
		/// element's range. For example, a filter spanning x 0..10 and an element spanning x 20..30
		/// do not intersect, so the element's mode becomes Ignore.
		/// </summary>
		public void OnElementRange( Bounds range, ref ElementImportMode mode )
		{
			if ( null == m_sourceFile.Options.m_filterVolume || m_sourceFile.Options.m_filterVolume.Bounds.Intersects( range ) )
			{
				return;
			}
			mode = ElementImportMode.Ignore;
		}
	    
		/// <summary>
		/// From the first matching mesh-options entry, each setting is copied only when its own
		/// override flag is set. Unflagged settings keep the session defaults set in
		/// InitializeSessionForImport.
		/// </summary>
		public void OnElementSymbology( DalvorioElementImportInfo element, DalvorioElementImportOptions options )
		{
			if ( null == m_sourceFile.Options.m_meshOptionsMapping )
			{
				return;
			}

			var entry = m_sourceFile.Options.m_meshOptionsMapping.GetFirstMatchingEntry( element );
			if ( entry == null )
			{
				return;
			}

			if ( entry.OverrideImportMode )
			{
				options.ElementImportMode = entry.m_elementImportMode;
			}
			if ( entry.OverrideChordTolerance )
			{
				options.ChordTolerance = entry.m_chordTolerance;
			}
			if ( entry.OverrideAngleTolerance )
			{
				options.NormalAngleTolerance = entry.m_normalAngleTolerance;
			}
			if ( entry.OverrideCalculateTangents )
			{
				options.GenerateTangents = entry.m_calculateTangents;
			}
			if ( entry.OverrideAllowDecimation )
			{
				options.AllowDecimation = entry.m_allowDecimation;
			}
			if ( entry.OverrideDoubleSidedMode )
			{
				options.DoubleSidedMode = entry.m_doubleSidedMode;
			}
		}

		private void ApplyMaterialMapping( IDalvorioElementInfo element )
		{
			// Reset first so that a material mapped for the previous element or group does not
			// carry over when nothing matches now.
			m_currentMaterialFromMapping = null;

			if ( null == m_sourceFile.Options.m_materialMapping )
			{
				return;
			}

			var entry = m_sourceFile.Options.m_materialMapping.GetFirstMatchingEntry( element );
			if ( entry != null )
			{
				m_currentMaterialFromMapping = entry.m_material;
			}
		}
	    
	    /// <summary>
	    /// Starts a separate element: its proxy is created in the level group named by the element
	    /// and placed at the element's center.
	    /// </summary>
	    public void OnBeginElement( DalvorioElementImportInfo element )
	    {
		    m_currentImportMode = ElementImportMode.Separate;
		    m_currentColor = element.Color;

		    var levelGroup = m_sourceFile.LevelsParent.FindLevelGroup( element.Level );
			
		    m_currentElementProxy = DalvorioElementProxy.Create( m_sourceFile, levelGroup, element );
		    m_currentElementProxy.transform.position = element.ElementCenter;

		    ApplyMaterialMapping ( element );
	    }

	    public void OnEndElement()
	    {
	        m_currentElementProxy = null;
	    }

		public void OnBeginCombinedElements( string level, Color32 color )
		{
			m_currentImportMode = ElementImportMode.CombineByLevelAndColor;
			m_currentColor = color;
	        
			var levelGroup = m_sourceFile.LevelsParent.FindLevelGroup( level );
	        
			m_currentColorGroup = DalvorioElementColorGroup.Create( levelGroup, level, color, m_sourceFile.Options );

			ApplyMaterialMapping ( m_currentColorGroup );
		}

		public void OnEndCombinedElements()
		{
			m_currentColorGroup = null;
		}
	    
	    /// <summary>
	    /// Vertex data only accumulates here. A tangent is stored only when the vertex carries one.
	    /// </summary>
	    public void OnMeshVertex( VertexImportInfo vertexInfo )
	    {
		    m_vertices.Add( vertexInfo.m_vertex );
			m_normals.Add( vertexInfo.m_normal );
			m_uv1.Add( vertexInfo.m_uv1 );

			if ( vertexInfo.m_tangent.HasValue )
			{
				m_tangents.Add( vertexInfo.m_tangent.Value );
			}
	    }

	    /// <summary>
	    /// Builds one mesh from the buffered vertices under the current element proxy or color
	    /// group. A mapped material takes precedence over the per-color material from the file's
	    /// color manager.
	    /// </summary>
	    public void OnMeshIndices( int[] indices )
	    {
		    var transformParent = GetParentForCurrentMesh();

		    var meshProxy = DalvorioElementMesh.Create( transformParent, m_sourceFile.Options );
			meshProxy.GetComponent<MeshFilter>().mesh = CreateMeshFromBuffers( indices );

			if ( m_currentMaterialFromMapping ) 
			{
				meshProxy.GetComponent<MeshRenderer>().material = m_currentMaterialFromMapping;
			}
			else 
			{
				meshProxy.GetComponent<MeshRenderer>().sharedMaterial = m_sourceFile.m_elementColorManager.GetMaterialForColor(m_currentColor);
			}

			// Only the Box and Mesh modes add a collider; any other mode leaves the mesh without
			// one.
			switch ( m_sourceFile.Options.m_generateColliders )
			{
				case ColliderGenerationMode.Box:
					meshProxy.GenerateBoxCollider();
					break;
				case ColliderGenerationMode.Mesh:
					meshProxy.GenerateMeshCollider();
					break;
			}
		}

	    private Transform GetParentForCurrentMesh()
	    {
		    // Picks the parent by the mode set in the last begin call; any other mode logs an
		    // error and returns null.
		    switch ( m_currentImportMode )
		    {
			    case ElementImportMode.CombineByLevelAndColor:
					return m_currentColorGroup.transform;
			    case ElementImportMode.Separate:
					return m_currentElementProxy.transform;
				default:
					DalvorioLogger.Error( "Unexpected import mode in DalvorioElementImporter" );
					return null;
		    }
	    }

	    /// <summary>
	    /// Tangents are assigned only when at least one was buffered. UploadMeshData(true) discards
	    /// the CPU-side copy, so the mesh is not readable from script afterwards.
	    /// </summary>
	    private Mesh CreateMeshFromBuffers( int[] indices )
	    {
	        var mesh = new Mesh();

	        mesh.vertices = m_vertices.ToArray();
	        mesh.normals = m_normals.ToArray();
	        mesh.uv = m_uv1.ToArray();

	        if ( m_tangents.Count != 0 )
	        {
	            mesh.tangents = m_tangents.ToArray();
	        }

	        mesh.triangles = indices;
	        mesh.Optimize();
	        mesh.UploadMeshData( true );

	        // Clearing the buffers lets the next mesh start empty, since they are shared across
	        // every mesh in the import.
	        m_vertices.Clear();
	        m_normals.Clear();
	        m_uv1.Clear();
	        m_tangents.Clear();

	        return mesh;
	    }

		private readonly DalvorioFileProxy m_sourceFile;
		private DalvorioElementProxy m_currentElementProxy;
		/// <summary>
		/// Decides whether GetParentForCurrentMesh uses m_currentElementProxy or
		/// m_currentColorGroup.
		/// </summary>
		private ElementImportMode m_currentImportMode;
		private Color32 m_currentColor;
		private DalvorioElementColorGroup m_currentColorGroup;
		private Material m_currentMaterialFromMapping;
		
		//if true, the importer will track all imported objects for undo
		private bool m_trackForUndo;
		
	    readonly List<Vector3> m_vertices;
	    readonly List<Vector3> m_normals;
	    readonly List<Vector2> m_uv1;
	    readonly List<Vector4> m_tangents;
	}
}
