/*
 * Loads a model with DalvorioFileProxy.Create and imports its elements, either all of them or only
 * those with chosen provenances, then checks the resulting hierarchy: level groups, element
 * proxies or per-level colour groups, meshes, shared materials and per-element data. It also
 * checks what reaches the logger, both through a Recorder that writes into m_log and through
 * Unity's console. xUnit makes a new instance for each test: the constructor resets the scene, and
 * Dispose puts back the default log writer and Info verbosity so a test that swaps them does not
 * affect the next one. Models are pipe-separated text records, one per line, written to disk by
 * TestScene.WriteModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvorio;
using UnityEngine;
using Xunit;

public class ImportTests : IDisposable
{
	// A model whose active view is its second view.
	const string TwoViews = "view|A|0,0,0|0,0,1|0,1,0|0|1|60|\nview|B|0,0,0|0,0,1|0,1,0|1|5|60|\nactiveview|B\n";

	/// <summary>
	/// Filled by Recorder once RecordLog has run; because each test gets its own instance, the list
	/// starts empty and an empty list means nothing was logged.
	/// </summary>
	readonly List<string> m_log = new List<string>();

	public ImportTests()
	{
		TestScene.Reset();
	}

	public void Dispose()
	{
		DalvorioLogger.LogWriter = new DalvorioLogger.DefaultLogWriter();
		DalvorioLogger.Verbosity = DalvorioLogger.LogLevel.Info;
	}

	// An ILogWriter that records "Level: message".
	class Recorder : DalvorioLogger.ILogWriter
	{
		/// <summary>
		/// RecordLog sets this to the test's own m_log, so lines land directly in the list the
		/// assertions read.
		/// </summary>
		public List<string> m_lines;
		/// <summary>
		/// The level's enum name comes first, giving lines such as "Warning: No view named B: the
		/// active view stays A"; the Unity object argument is dropped.
		/// </summary>
		public void LogMessage( DalvorioLogger.LogLevel level, string message, UnityEngine.Object obj ) { m_lines.Add( level + ": " + message ); }
	}

	void RecordLog()
	{
		DalvorioLogger.LogWriter = new Recorder { m_lines = m_log };
	}

	/// <summary>
	/// Returns child names in sibling order, so the assertions also check the order in which level
	/// groups were created or sorted.
	/// </summary>
	static string[] Names( Transform parent )
	{
		return Enumerable.Range( 0, parent.childCount ).Select( i => parent.GetChild( i ).name ).ToArray();
	}

	[Fact]
	public void CreateReadsTheModelsLevelsViewsItemSchemaAndOrigin()
	{
		// Create reads only the model's header data; element proxies and level children appear
		// only after an import.
		var fileProxy = DalvorioFileProxy.Create( TestScene.SamplePath, null );

		Assert.Equal( "Dalvorio File Proxy (sample)", fileProxy.name );
		Assert.Equal( new[] { "Doors", "Furniture", "Roof", "Walls" }, fileProxy.m_levels );
		Assert.Equal( new[] { "Door", "Slab", "Table", "Wall" }, fileProxy.m_itemClasses );
		// Levels and item classes come back in alphabetical order, while the views keep an order
		// that is not alphabetical.
		Assert.Equal( new[] { "Overview", "Floor Plan" }, fileProxy.m_views );
		Assert.Equal( "Overview", fileProxy.ActiveView );
		var table = fileProxy.m_itemPropertyTable;
		Assert.Equal( new[] { "Dimensions", "Identity", "Material" }, table.m_categories );
		Assert.Equal( new[] { "Dimensions/Height", "Dimensions/Width", "Identity/Mark", "Material/Finish" },
			table.m_categoryNamePairs.Select( p => p.Category + "/" + p.Name ) );
		Assert.Equal( new long[] { 1000, 0, 2000 }, new[] { fileProxy.m_offset.m_x, fileProxy.m_offset.m_y, fileProxy.m_offset.m_z } );

		// The model's activeview record picks its second view, B, over the first.
		Assert.Equal( "B", DalvorioFileProxy.Create( TestScene.WriteModel( TwoViews ), null ).ActiveView );
	}

	[Fact]
	public void ImportElementsCreatesSortedLevelGroupsAndElementProxiesWithMeshesAndColorMaterials()
	{
		var fileProxy = TestScene.Import();

		var levels = fileProxy.LevelsParent.transform;
		Assert.Equal( new[] { "Doors", "Furniture", "Roof", "Walls" }, Names( levels ) );
		var elements = fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true );
		// GetComponentsInChildren walks the levels in sibling order, so the ids follow the level
		// order: Doors (103), Furniture (105), Roof (104), Walls (101, 102).
		Assert.Equal( new long[] { 103, 105, 104, 101, 102 }, elements.Select( e => e.m_elementId ) );
		Assert.All( elements, e => Assert.Equal( e.m_level, e.transform.parent.name ) );
		Assert.Equal( new[] { "(4.50, 1.05, -0.10)", "(2.75, 0.75, 4.50)", "(5.00, 3.00, 5.00)", "(5.00, 1.50, 9.90)", "(5.00, 1.50, 0.00)" },
			elements.Select( e => e.transform.position.ToString() ) );

		// Doors sorts first, so the first proxy is the door.
		var door = elements[0];
		Assert.Equal( new Color32( 80, 160, 255, 128 ), door.m_color );
		Assert.Equal( new[] { "GlassDoor", "Door", "Entrance door" }, new[] { door.m_cellName, door.m_itemClass, door.m_itemDescription } );
		Assert.Equal( new DalvorioProvenanceInfo( 1, 5003 ), door.m_provenance );
		// The property list keeps the element's own order (Height, Mark, Width), not the sorted
		// order of the property table.
		Assert.Equal( new[] { "Dimensions/Height=2.1", "Identity/Mark=D-01", "Dimensions/Width=1" },
			Enumerable.Range( 0, door.m_itemPropertyList.Count ).Select( i => door.m_itemPropertyList.Get( i ) ).Select( p => p.Category + "/" + p.Name + "=" + p.Value ) );
		Assert.Equal( new DalvorioProvenanceInfo( 2, 7001 ), elements[1].m_provenance );

		// one mesh per element, its vertices around the element's centre, no colliders by default
		var meshes = elements.Select( e => Assert.Single( e.GetComponentsInChildren<DalvorioElementMesh>() ) ).ToArray();
		// The fourth proxy is wall 101, whose mesh has 24 vertices; each of the others has 4.
		Assert.Equal( new[] { 4, 4, 4, 24, 4 }, meshes.Select( m => m.GetComponent<MeshFilter>().sharedMesh.vertexCount ) );
		// A bounds centre of zero means the vertices are stored relative to the element, and its
		// transform supplies the scene position.
		Assert.All( meshes, m => Assert.Equal( Vector3.zero.ToString(), m.GetComponent<MeshFilter>().sharedMesh.bounds.center.ToString() ) );
		Assert.Empty( fileProxy.GetComponentsInChildren<Collider>( true ) );

		// one material per colour; the transparent colour's is set up for blending, the opaque one's is not
		var materials = meshes.Select( m => m.GetComponent<MeshRenderer>().sharedMaterial ).ToArray();
		Assert.Equal( 2, materials.Distinct().Count() );
		// The glass door has the only colour with alpha below 255, so every other element shares a
		// single grey material.
		Assert.All( materials.Skip( 1 ), m => Assert.Same( materials[1], m ) );
		var glass = materials[0];
		var grey = materials[1];
		Assert.Equal( new Color32( 80, 160, 255, 128 ), (Color32) glass.color );
		Assert.Equal( new Color32( 200, 200, 200, 255 ), (Color32) grey.color );
		// 3000 is Unity's Transparent render queue and 2000 its Geometry queue; the alpha of 128
		// versus 255 decides which set-up a colour's material gets.
		Assert.Equal( new[] { 3000, 3 }, new[] { glass.renderQueue, glass.GetInt( "_Mode" ) } );
		Assert.True( glass.IsKeywordEnabled( "_ALPHAPREMULTIPLY_ON" ) );
		Assert.Equal( new[] { 2000, 0 }, new[] { grey.renderQueue, grey.GetInt( "_Mode" ) } );
		Assert.False( grey.IsKeywordEnabled( "_ALPHAPREMULTIPLY_ON" ) );
	}

	[Fact]
	public void ImportCombinedByLevelAndColorMakesOneColorGroupMeshPerLevelAndColor()
	{
		// The callback sets the import mode on the proxy before the import runs.
		var fileProxy = TestScene.Import( null, p => p.Options.m_elementImportMode = ElementImportMode.CombineByLevelAndColor );

		Assert.Empty( fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true ) );
		var groups = fileProxy.GetComponentsInChildren<DalvorioElementColorGroup>( true );
		Assert.Equal( new[] { "Doors", "Furniture", "Roof", "Walls" }, groups.Select( g => g.transform.parent.name ) );
		Assert.Equal( new[] { "Doors", "Furniture", "Roof", "Walls" }, groups.Select( g => g.m_level ) );
		Assert.Equal( new Color32( 80, 160, 255, 128 ), groups[0].m_color );

		// the walls' group holds both walls' vertices, in scene coordinates
		var walls = Assert.Single( groups[3].GetComponentsInChildren<DalvorioElementMesh>() );
		var mesh = walls.GetComponent<MeshFilter>().sharedMesh;
		// 28 = 24 vertices from wall 101 + 4 from wall 102, merged into one mesh.
		Assert.Equal( 28, mesh.vertexCount );
		// Unlike per-element meshes, a merged mesh is in scene coordinates, so its bounds centre
		// is the walls' centre rather than zero.
		Assert.Equal( "(5.00, 1.50, 5.00)", mesh.bounds.center.ToString() );
		Assert.Equal( (Color32) groups[3].m_color, (Color32) walls.GetComponent<MeshRenderer>().sharedMaterial.color );
	}

	[Fact]
	public void ImportElementListImportsTheElementsWithThoseProvenances()
	{
		var fileProxy = DalvorioFileProxy.Create( TestScene.SamplePath, null );
		RecordLog();

		// Element 105 has provenance (2, 7001) and element 102 has (1, 5002); only levels that
		// receive an imported element get a group.
		var provenances = new HashSet<DalvorioProvenanceInfo> { new DalvorioProvenanceInfo( 2, 7001 ), new DalvorioProvenanceInfo( 1, 5002 ) };
		Assert.True( DalvorioElementImporter.ImportElementListFromFile( fileProxy, provenances, null ) );

		Assert.Equal( new[] { "Furniture", "Walls" }, Names( fileProxy.LevelsParent.transform ) );
		var elements = fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true );
		Assert.Equal( new long[] { 105, 102 }, elements.Select( e => e.m_elementId ) );
		Assert.Equal( "(5.00, 1.50, 0.00)", elements[1].transform.position.ToString() );
		Assert.All( elements, e => Assert.Single( e.GetComponentsInChildren<DalvorioElementMesh>() ) );
		Assert.Empty( m_log );
	}

	[Fact]
	public void AProvenanceThatMatchesNoElementImportsNothing()
	{
		var fileProxy = DalvorioFileProxy.Create( TestScene.SamplePath, null );
		RecordLog();

		// The element id 7001 exists only with file id 2, so both parts of a provenance must
		// match; a miss still returns true and logs nothing.
		var provenances = new HashSet<DalvorioProvenanceInfo> { new DalvorioProvenanceInfo( 1, 7001 ) };
		Assert.True( DalvorioElementImporter.ImportElementListFromFile( fileProxy, provenances, null ) );

		Assert.Equal( 0, fileProxy.LevelsParent.transform.childCount );
		Assert.Empty( m_log );
	}

	[Fact]
	public void NativeAdminForwardsTheLibrarysMessagesToTheLoggerAtTheirLevel()
	{
		// a custom writer gets every message at its level
		RecordLog();
		// Clearing the cache directory logs an Info message, which gives the first expected line.
		DalvorioNativeAdmin.ClearCacheDirectory();
		var path = TestScene.WriteModel( TwoViews );
		var fileProxy = DalvorioFileProxy.Create( path, null );
		// The file is overwritten after Create read active view B, so at import time B is gone;
		// the import logs a warning and falls back to A.
		File.WriteAllText( path, "view|A|0,0,0|0,0,1|0,1,0|0|1|60|\n" );
		fileProxy.ImportElements();
		Assert.Equal( new[] { "Info: DalvorioUnity cache directory cleared", "Warning: No view named B: the active view stays A" }, m_log );
		Assert.Equal( "A", fileProxy.ActiveView );

		// the default writer goes to Unity's console, below the verbosity only
		var received = new List<string>();
		Application.LogCallback onLog = ( message, stackTrace, type ) => received.Add( type + ": " + message );
		Application.logMessageReceived += onLog;
		try
		{
			DalvorioLogger.LogWriter = new DalvorioLogger.DefaultLogWriter();
			// At Warning verbosity the cache directory's Info message is dropped and only the
			// warning reaches the console; once verbosity is back to Info, the Info message
			// arrives as LogType.Log.
			DalvorioLogger.Verbosity = DalvorioLogger.LogLevel.Warning;
			DalvorioNativeAdmin.ClearCacheDirectory();
			DalvorioLogger.Warning( "careful" );
			DalvorioLogger.Verbosity = DalvorioLogger.LogLevel.Info;
			DalvorioNativeAdmin.ClearCacheDirectory();
		}
		finally
		{
			// Done in finally so that a failing call cannot leave the handler attached to Unity's
			// global log event.
			Application.logMessageReceived -= onLog;
		}
		Assert.Equal( new[] { "Warning: careful", "Log: DalvorioUnity cache directory cleared" }, received );
	}

	[Theory]
	[InlineData( null, "No such file or directory" )]
	[InlineData( "origin|1000|0|2000\nwall|1\n", "not a DalvorioUnity model (line 2: unknown record)" )]
	public void AnUnreadableFileLogsTheLibrarysErrorAndLeavesNoProxy( string model, string reason )
	{
		// A null model stands for a path that doesn't exist; the other case writes a model whose
		// second line is a record type the reader does not recognise.
		var path = model == null ? Path.Combine( Path.GetTempPath(), "dalvorio-missing.dgn" ) : TestScene.WriteModel( model );
		RecordLog();

		Assert.Null( DalvorioFileProxy.Create( path, null ) );

		// Two errors are expected in order: the library's reason for failing to open the file,
		// then Create's own failure message.
		Assert.Equal( new[] { "Error: Could not open " + path + ": " + reason, "Error: Could not create DalvorioFileProxy - failed to open " + path }, m_log );
		// A failed Create must leave no GameObject behind in the scene.
		Assert.Empty( UnityEngine.Object.FindObjectsOfType<Transform>( true ) );
	}

	[Fact]
	public void ACancelFromTheProgressCallbackStopsTheImport()
	{
		var fileProxy = DalvorioFileProxy.Create( TestScene.SamplePath, null );
		var calls = 0;

		// Only "Processing elements" messages are counted, and the callback returns true to
		// cancel. The first such call returns false and the second true, and the import then stops
		// with only element 101 in the scene.
		DalvorioElementImporter.ImportElementsFromFile( fileProxy, ( message, fraction ) => message == "Processing elements" && ++calls > 1 );

		Assert.Equal( 2, calls );
		Assert.Equal( 101, Assert.Single( fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true ) ).m_elementId );
	}
}
