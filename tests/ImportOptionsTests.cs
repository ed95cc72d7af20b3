/*
 * Imports the sample model, or small models written for one test, with one import option or
 * mapping asset changed at a time, then checks the hierarchy it produced: element proxies keyed by
 * id, their single DalvorioElementMesh child, mesh data, layers, shadows, colliders, materials and
 * replacement objects. Options are set through the callback passed to TestScene.Import before the
 * import runs. Later tests call DalvorioFileProxy methods directly to clear and reimport elements,
 * reset the origin offset, make cameras from saved views, build colour materials and save a
 * prefab. Private fields are reached by reflection where no public member exposes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalvorio;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Criteria = Dalvorio.DalvorioCriteria;

public class ImportOptionsTests
{
	/// <summary>
	/// xUnit runs each test on a new instance, so the scene is reset before every test.
	/// </summary>
	public ImportOptionsTests()
	{
		TestScene.Reset();
	}

	/// <summary>
	/// Builds a one-criterion IsEqualTo list, the form every mapping entry here uses.
	/// </summary>
	private static DalvorioCriteriaList Where( Criteria.CriteriaType type, string value )
	{
		return new DalvorioCriteriaList { new Criteria( type, Criteria.ComparisonType.IsEqualTo, value ) };
	}

	/// <summary>
	/// Keys the element proxies by m_elementId, inactive ones included; ToDictionary throws if two
	/// proxies share an id.
	/// </summary>
	private static Dictionary<long, DalvorioElementProxy> Elements( DalvorioFileProxy fileProxy )
	{
		return fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true ).ToDictionary( e => e.m_elementId );
	}

	/// <summary>
	/// Single throws unless exactly one element mesh lies under the parent, so every call also
	/// checks that.
	/// </summary>
	private static DalvorioElementMesh MeshOf( Component parent )
	{
		return parent.GetComponentsInChildren<DalvorioElementMesh>( true ).Single();
	}

	// A replacement prefab: a unit cube's renderer.
	private static GameObject Cube()
	{
		// Only two opposite corners are set, enough for the mesh's bounds to span a unit cube
		// centred on the origin; the mesh has no triangles.
		var cube = new GameObject( "Cube" );
		cube.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3( -0.5f, -0.5f, -0.5f ), new Vector3( 0.5f, 0.5f, 0.5f ) } };
		cube.AddComponent<MeshRenderer>();
		return cube;
	}

	[Fact]
	public void DefaultOptionsReachEveryMesh()
	{
		var fileProxy = TestScene.Import( null, p =>
		{
			p.Options.m_doubleSidedMode = DoubleSidedMode.DoubleSided;
			p.Options.m_calculateTangents = true;
			p.Options.m_layer = new DalvorioLayer { m_value = 8 };
			p.Options.m_castShadows = ShadowCastingMode.Off;
		} );

		// Wall 102 is one quad imported double-sided: the second four vertices carry the reversed
		// winding, 0,3,2 becoming 4,6,7, giving 8 vertices and 12 indices.
		var wall = Elements( fileProxy )[102];
		var mesh = MeshOf( wall ).GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal( 8, mesh.vertexCount );
		Assert.Equal( new[] { 0, 3, 2, 0, 2, 1, 4, 6, 7, 4, 5, 6 }, mesh.triangles );
		Assert.Equal( 8, mesh.tangents.Length );
		// With tangent calculation on, every vertex gets a tangent; the first is +x with a w of
		// -1.
		Assert.Equal( new Vector4( 1, 0, 0, -1 ), mesh.tangents[0] );
		// The layer is set on both the element object and its mesh child.
		Assert.Equal( 8, wall.gameObject.layer );
		Assert.Equal( 8, MeshOf( wall ).gameObject.layer );
		Assert.Equal( ShadowCastingMode.Off, MeshOf( wall ).GetComponent<MeshRenderer>().shadowCastingMode );
	}

	[Theory]
	[InlineData( ColliderGenerationMode.None )]
	[InlineData( ColliderGenerationMode.Box )]
	[InlineData( ColliderGenerationMode.Mesh )]
	public void CollidersFollowTheOption( ColliderGenerationMode mode )
	{
		var fileProxy = TestScene.Import( null, p => p.Options.m_generateColliders = mode );

		var mesh = MeshOf( Elements( fileProxy )[101] );
		var box = mesh.GetComponent<BoxCollider>();
		var meshCollider = mesh.GetComponent<MeshCollider>();
		// Exactly one collider kind, or none, appears on the mesh object; the box matches wall
		// 101's size of 10 by 3 by 0.2, and a mesh collider reuses the filter's own mesh instance.
		Assert.Equal( mode == ColliderGenerationMode.Box, box != null );
		Assert.Equal( mode == ColliderGenerationMode.Mesh, meshCollider != null );
		if ( box != null ) Assert.Equal( new Vector3( 10, 3, 0.2f ), box.size );
		if ( meshCollider != null ) Assert.Same( mesh.GetComponent<MeshFilter>().sharedMesh, meshCollider.sharedMesh );
	}

	[Fact]
	public void FilterVolumeSkipsTheElementsOutsideIt()
	{
		// Reflection sets the private m_bounds, here a unit cube around the volume's position
		// (2.75, 0.75, 4.5) at the table top, so only the table, 105, is imported.
		var volume = DalvorioFilterVolume.Create();
		volume.transform.position = new Vector3( 2.75f, 0.75f, 4.5f );
		typeof( DalvorioFilterVolume ).GetField( "m_bounds", BindingFlags.NonPublic | BindingFlags.Instance )
			.SetValue( volume.GetComponent<DalvorioFilterVolume>(), new Bounds( Vector3.zero, Vector3.one ) );

		var fileProxy = TestScene.Import( null, p => p.Options.m_filterVolume = volume.GetComponent<DalvorioFilterVolume>() );

		Assert.Equal( new long[] { 105 }, Elements( fileProxy ).Keys );
	}

	[Theory]
	[InlineData( true )]
	[InlineData( false )]
	public void ActiveViewHidesItsLevelsWhenFiltering( bool filter )
	{
		// The "Floor Plan" view is expected to leave out the Roof level holding 104; the filter
		// flag decides whether that carries into the import, and the other four elements come in
		// either way.
		var fileProxy = TestScene.Import( null, p =>
		{
			p.ActiveView = "Floor Plan";
			p.Options.m_filterBasedOnActiveView = filter;
		} );

		Assert.Equal( !filter, Elements( fileProxy ).ContainsKey( 104 ) );
		Assert.Equal( 4, Elements( fileProxy ).Keys.Count( id => id != 104 ) );
	}

	[Fact]
	public void MeshOptionsMappingOverridesTheDefaultsPerElement()
	{
		var mapping = ScriptableObject.CreateInstance<DalvorioMeshOptionsMapping>();
		// The Walls entry overrides only double-sidedness and tangents; the Door entry overrides
		// only the import mode, turning the door back into a separate element while the rest
		// combine.
		var walls = new DalvorioMeshOptionsMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.Level, "Walls" ),
			OverrideDoubleSidedMode = true, m_doubleSidedMode = DoubleSidedMode.DoubleSided, OverrideCalculateTangents = true, m_calculateTangents = true };
		var door = new DalvorioMeshOptionsMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.ItemClass, "Door" ),
			OverrideImportMode = true, m_elementImportMode = ElementImportMode.Separate };
		mapping.m_mappingEntries.AddRange( new[] { walls, door } );

		var fileProxy = TestScene.Import( null, p =>
		{
			p.Options.m_elementImportMode = ElementImportMode.CombineByLevelAndColor;
			p.Options.m_meshOptionsMapping = mapping;
		} );

		// 103 is the only element proxy left, so combining applied everywhere else, and its mesh
		// has no tangents since no entry matching it asks for them.
		Assert.Equal( new long[] { 103 }, Elements( fileProxy ).Keys );
		Assert.Empty( MeshOf( Elements( fileProxy )[103] ).GetComponent<MeshFilter>().sharedMesh.tangents );
		var groups = fileProxy.GetComponentsInChildren<DalvorioElementColorGroup>().ToDictionary( g => g.m_level );
		Assert.Equal( new[] { "Furniture", "Roof", "Walls" }, groups.Keys.OrderBy( l => l ) );
		var wallMesh = MeshOf( groups["Walls"] ).GetComponent<MeshFilter>().sharedMesh;
		// The combined Walls mesh is expected to hold 2 × 3 × 14 indices and a tangent per vertex,
		// both from the Walls entry's overrides; the Roof group keeps the defaults and its 6
		// indices, one single-sided quad.
		Assert.Equal( 2 * 3 * 14, wallMesh.triangles.Length );
		Assert.Equal( wallMesh.vertexCount, wallMesh.tangents.Length );
		Assert.Equal( 6, MeshOf( groups["Roof"] ).GetComponent<MeshFilter>().sharedMesh.triangles.Length );
	}

	[Fact]
	public void MeshOptionsEntryCanIgnoreElements()
	{
		var mapping = ScriptableObject.CreateInstance<DalvorioMeshOptionsMapping>();
		mapping.m_mappingEntries.Add( new DalvorioMeshOptionsMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.Level, "Walls" ),
			OverrideImportMode = true, m_elementImportMode = ElementImportMode.Ignore } );

		var fileProxy = TestScene.Import( null, p => p.Options.m_meshOptionsMapping = mapping );

		// Ignore drops both walls at import, leaving 103, 104 and 105.
		Assert.Equal( new long[] { 103, 104, 105 }, Elements( fileProxy ).Keys.OrderBy( id => id ) );
	}

	[Fact]
	public void MaterialMappingGivesTheMatchingElementsItsMaterial()
	{
		// The glass material is a copy of the default resource, so it is a distinct instance that
		// Assert.Same can tell apart.
		var glass = new Material( Resources.Load<Material>( "Dalvorio Default Material" ) ) { name = "Glass" };
		var mapping = ScriptableObject.CreateInstance<DalvorioMaterialMapping>();
		mapping.m_mappingEntries.Add( new DalvorioMaterialMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.CellName, "GlassDoor" ), m_material = glass } );

		var fileProxy = TestScene.Import( null, p => p.Options.m_materialMapping = mapping );

		Assert.Same( glass, MeshOf( Elements( fileProxy )[103] ).GetComponent<MeshRenderer>().sharedMaterial );
		// Unmapped elements keep a material named after their colour.
		Assert.Equal( "RGBA(200, 200, 200, 255)", MeshOf( Elements( fileProxy )[101] ).GetComponent<MeshRenderer>().sharedMaterial.name );
	}

	[Fact]
	public void ObjectOptionsMappingSetsLayerShadowsAndColliders()
	{
		var mapping = ScriptableObject.CreateInstance<DalvorioObjectOptionsMapping>();
		mapping.m_mappingEntries.Add( new DalvorioObjectOptionsMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.Level, "Furniture" ),
			OverrideLayer = true, m_layer = new DalvorioLayer { m_value = 9 }, OverrideCastShadows = true, m_castShadows = ShadowCastingMode.Off,
			OverrideGenerateColliders = true, m_generateColliders = ColliderGenerationMode.Mesh } );

		var fileProxy = TestScene.Import( null, p =>
		{
			p.Options.m_generateColliders = ColliderGenerationMode.Box;
			p.Options.m_objectOptionsMapping = mapping;
		} );

		// The Furniture entry changes layer, shadows and collider kind for the table only; wall
		// 101 keeps layer 0, shadows on and the box colliders chosen as the default.
		var table = Elements( fileProxy )[105];
		Assert.Equal( new[] { 9, 9 }, new[] { table.gameObject.layer, MeshOf( table ).gameObject.layer } );
		Assert.Equal( ShadowCastingMode.Off, MeshOf( table ).GetComponent<MeshRenderer>().shadowCastingMode );
		Assert.NotNull( MeshOf( table ).GetComponent<MeshCollider>() );
		Assert.Null( MeshOf( table ).GetComponent<BoxCollider>() );
		var wall = MeshOf( Elements( fileProxy )[101] );
		Assert.Equal( 0, wall.gameObject.layer );
		Assert.Equal( ShadowCastingMode.On, wall.GetComponent<MeshRenderer>().shadowCastingMode );
		Assert.NotNull( wall.GetComponent<BoxCollider>() );
	}

	[Fact]
	public void GeometryMappingReplacesTheMeshesScaledAndAligned()
	{
		// Warnings are collected through Application.logMessageReceived to see the invalid Door
		// entry reported; the handler is removed right after the import.
		var warnings = new List<string>();
		Application.LogCallback onLog = ( message, stack, type ) => { if ( type == LogType.Warning ) warnings.Add( message ); };
		Application.logMessageReceived += onLog;
		var mapping = ScriptableObject.CreateInstance<DalvorioGeometryMapping>();
		// An empty m_gameObjects list makes this entry invalid, so the door keeps its imported
		// mesh.
		mapping.m_mappingEntries.Add( new DalvorioGeometryMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.ItemClass, "Door" ), m_gameObjects = new List<GameObject>() } );
		mapping.m_mappingEntries.Add( new DalvorioGeometryMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.ItemClass, "Table" ),
			m_gameObjects = new List<GameObject> { Cube() }, m_scalingMode = DalvorioGeometryMapping.ScalingMode.XAxis, m_alignmentY = DalvorioGeometryMapping.AlignmentY.Bottom } );

		var fileProxy = TestScene.Import( null, p => p.Options.m_geometryMapping = mapping );
		Application.logMessageReceived -= onLog;

		var table = Elements( fileProxy )[105];
		Assert.Empty( table.GetComponentsInChildren<DalvorioElementMesh>() );
		var replacement = table.transform.GetChild( 0 );
		Assert.Equal( 1, table.transform.childCount );
		// XAxis scaling makes the unit cube as wide in x as the table, a factor of 1.5; Bottom
		// alignment then puts the cube's centre half its scaled height, 0.75, above its base, at y
		// 1.5.
		Assert.Equal( new Vector3( 1.5f, 1.5f, 1.5f ), replacement.localScale );
		Assert.Equal( new Vector3( 2.75f, 1.5f, 4.5f ), replacement.position );
		Assert.NotNull( MeshOf( Elements( fileProxy )[103] ) );
		Assert.Contains( warnings, w => w.StartsWith( "Ignoring invalid Geometry Mapping entry" ) );
	}

	[Fact]
	public void GeometryMappingKeepsOneReplacementForAnElementMatchedTwice()
	{
		// The two element lines differ only in their last field, Seat and Back; their vertex
		// positions together span x 0 to 2, y 0 to 1 and z 0 to 1.
		var model = TestScene.WriteModel( "level|Furniture\n" +
			"element|7|Furniture|200,200,200,255|Chair|1|7|Chair|Seat\nvertex|0,0,0|0,1,0|0,0\nvertex|1,0,0|0,1,0|1,0\nvertex|1,0,1|0,1,0|1,1\ntriangle|0,2,1\n" +
			"element|7|Furniture|200,200,200,255|Chair|1|7|Chair|Back\nvertex|0,0,1|0,0,-1|0,0\nvertex|2,0,1|0,0,-1|1,0\nvertex|2,1,1|0,0,-1|1,1\ntriangle|0,2,1\n" );
		var mapping = ScriptableObject.CreateInstance<DalvorioGeometryMapping>();
		mapping.m_mappingEntries.Add( new DalvorioGeometryMappingEntry { m_criteriaList = Where( Criteria.CriteriaType.ItemClass, "Chair" ),
			m_gameObjects = new List<GameObject> { Cube() }, m_scalingMode = DalvorioGeometryMapping.ScalingMode.XAxis, m_alignmentY = DalvorioGeometryMapping.AlignmentY.Center } );

		var fileProxy = TestScene.Import( model, p => p.Options.m_geometryMapping = mapping );

		// Both parts end in one proxy with one replacement: the cube's scale of 2 matches the
		// combined width from x 0 to 2, and Center alignment puts it at the middle of the bounds,
		// (1, 0.5, 0.5).
		var chair = fileProxy.GetComponentsInChildren<DalvorioElementProxy>().Single();
		Assert.Equal( 1, chair.transform.childCount );
		Assert.Equal( new Vector3( 2, 2, 2 ), chair.transform.GetChild( 0 ).localScale );
		Assert.Equal( new Vector3( 1, 0.5f, 0.5f ), chair.transform.GetChild( 0 ).position );
	}

	[Fact]
	public void ClearElementsRemovesTheLevelGroups()
	{
		var fileProxy = TestScene.Import();

		// ClearElements must also remove the per-level grouping objects, and ImportElements
		// afterwards rebuilds all five elements.
		fileProxy.ClearElements();
		Assert.Empty( Object.FindObjectsOfType<DalvorioFileProxyLevels>( true ) );
		Assert.Empty( Object.FindObjectsOfType<DalvorioElementProxy>( true ) );

		fileProxy.ImportElements();
		Assert.Equal( 5, Elements( fileProxy ).Count );
	}

	[Fact]
	public void ResetGlobalOriginOffsetTakesTheModelsShiftAgain()
	{
		// A new GlobalOriginOffset applies no shift, so wall 102 lands at its model coordinates
		// (1005, 1.5, 2000).
		var fileProxy = TestScene.Import( null, p => p.m_offset = new GlobalOriginOffset() );
		Assert.Equal( new Vector3( 1005, 1.5f, 2000 ), Elements( fileProxy )[102].transform.position );

		// After the reset the reimport takes the offset (1000, 0, 2000) and subtracts it: 1005 −
		// 1000 = 5 and 2000 − 2000 = 0.
		fileProxy.ResetGlobalOriginOffset();
		fileProxy.ClearElements();
		fileProxy.ImportElements();

		Assert.Equal( new long[] { 1000, 0, 2000 }, new[] { fileProxy.m_offset.m_x, fileProxy.m_offset.m_y, fileProxy.m_offset.m_z } );
		Assert.Equal( new Vector3( 5, 1.5f, 0 ), Elements( fileProxy )[102].transform.position );
	}

	[Fact]
	public void ImportSavedViewsAsCamerasPlacesACameraPerView()
	{
		// The model's origin is subtracted from each view's position: Front at (502, 1.5, −306)
		// minus (500, 0, −300) is (2, 1.5, −6), and it looks along +z, so its rotation is
		// identity.
		var fileProxy = DalvorioFileProxy.Create( TestScene.WriteModel( "origin|500|0|-300\nlevel|Floor\n" +
			"view|Front|502,1.5,-306|0,0,1|0,1,0|0|5|45|\nview|Top|502,20,-299|0,-1,0|0,0,1|1|6|60|Floor\n" ), null );

		fileProxy.ImportSavedViewsAsCameras();

		var cameras = fileProxy.GetComponentsInChildren<Camera>().ToDictionary( c => c.name );
		Assert.Equal( new[] { "Front", "Top" }, cameras.Keys.OrderBy( n => n ) );
		var front = cameras["Front"];
		Assert.Equal( new Vector3( 2, 1.5f, -6 ), front.transform.position );
		Assert.Equal( Quaternion.identity, front.transform.rotation );
		Assert.False( front.orthographic );
		Assert.Equal( 45, front.fieldOfView );
		var top = cameras["Top"];
		// The Top camera looks down with +z as its up and is orthographic with size 6; directions
		// are compared within 1e-4 to absorb rotation rounding.
		Assert.True( Vector3.Distance( Vector3.down, top.transform.forward ) < 1e-4f && Vector3.Distance( Vector3.forward, top.transform.up ) < 1e-4f );
		Assert.True( top.orthographic );
		Assert.Equal( 6, top.orthographicSize );
	}

	[Fact]
	public void ImportColorTableMakesAMaterialPerColor()
	{
		// The proxy is created without importing elements; ImportColorTable alone fills its colour
		// manager.
		var fileProxy = DalvorioFileProxy.Create( TestScene.SamplePath, null );

		fileProxy.ImportColorTable();

		var colorManager = fileProxy.m_elementColorManager;
		// OnBeforeSerialize fills the private m_values list read through reflection; each material
		// is named after its colour, and the door's colour converts each byte b to b/255.
		colorManager.OnBeforeSerialize();
		var materials = (List<Material>) typeof( DalvorioElementColorManager ).GetField( "m_values", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( colorManager );
		Assert.Equal( new[] { "RGBA(200, 200, 200, 255)", "RGBA(80, 160, 255, 128)" }, materials.Select( m => m.name ) );
		Assert.Equal( new Color( 80 / 255f, 160 / 255f, 1, 128 / 255f ), materials[1].color );
	}

	[Fact]
	public void SaveCopyAsAssetStoresTheHierarchyAsAPrefab()
	{
		var fileProxy = TestScene.Import();

		fileProxy.SaveCopyAsAsset();

		// SaveCopyAsAsset writes a prefab under Assets, and the loaded asset is a different object
		// from the scene's file proxy.
		var asset = AssetDatabase.LoadAssetAtPath<GameObject>( "Assets/Dalvorio File Proxy (sample).prefab" );
		Assert.NotNull( asset );
		Assert.NotSame( fileProxy.gameObject, asset );
		Assert.Equal( 5, asset.GetComponentsInChildren<DalvorioElementProxy>( true ).Length );
		// The scene still holds its five elements, so saving a copy leaves the original in place.
		Assert.Equal( 5, Object.FindObjectsOfType<DalvorioElementProxy>( true ).Length );
	}
}
