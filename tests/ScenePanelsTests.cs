/*
 * Builds the level, tracked-criteria and saved-view panels in code the way a scene lays them out,
 * imports models, starts play through TestScene.Play, then clicks cell toggles through the event
 * system. The checks cover which element proxies are deactivated and what each cell shows, read
 * back by States as Undefined, Partial, On or Off. Deactivation follows a click at once, but the
 * scene manager recomputes level and criteria states, and fires its changed events, only on the
 * next frame, which is why the tests call Host.RunFrame before reading cell states. Panels are
 * rebuilt by OnPanelActivated.
 */
using System.Linq;
using Dalvorio;
using Tacticsoft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScenePanelsTests
{
	public ScenePanelsTests()
	{
		TestScene.Reset();
	}

	private static GameObject UIObject( string name, Transform parent )
	{
		// A RectTransform is added before parenting, and SetParent with false keeps the local
		// layout instead of the world position.
		var go = new GameObject( name );
		go.AddComponent<RectTransform>();
		go.transform.SetParent( parent, false );
		return go;
	}

	// A panel as a scene holds it: the panel, its table view with the data source, whose cell prefab (an inactive
	// template) has a label, a toggle and a partial indicator, and the "no criteria" cell where the panel has one.
	private static P Panel<P, TCell>() where P : DalvorioUIPanel where TCell : DalvorioUITableVisibilityCell
	{
		// The template has no parent, so its cell never turns up among a panel's children; only
		// cells the table creates from it do.
		var template = UIObject( typeof( TCell ).Name, null );
		var cell = template.AddComponent<TCell>();
		cell.m_label = UIObject( "Label", template.transform ).AddComponent<Text>();
		cell.m_toggle = UIObject( "Toggle", template.transform ).AddComponent<DalvorioUIToggle>();
		cell.m_partialIndicator = UIObject( "Partial", template.transform );
		template.SetActive( false );

		var panelObject = UIObject( typeof( P ).Name, null );
		var table = UIObject( "Table", panelObject.transform );
		var dataSource = table.AddComponent<DalvorioUITableDataSource>();
		dataSource.m_tableView = table.AddComponent<TableView>();
		dataSource.m_cellPrefab = cell;
		var panel = panelObject.AddComponent<P>();
		// Fields are set by reflection because P is generic; GetField finds only public fields, so
		// every panel type used here needs a public m_dataSource.
		typeof( P ).GetField( "m_dataSource" ).SetValue( panel, dataSource );
		// Only panels that declare a public m_tableView also get a "no criteria" cell; the
		// saved-views panel is one of them.
		if ( typeof( P ).GetField( "m_tableView" ) != null )
		{
			typeof( P ).GetField( "m_tableView" ).SetValue( panel, dataSource.m_tableView );
			typeof( P ).GetField( "m_noCriteriaCell" ).SetValue( panel, UIObject( "No Criteria", panelObject.transform ) );
		}
		return panel;
	}

	private static DalvorioUITableVisibilityCell[] Cells( DalvorioUIPanel panel )
	{
		// Without the includeInactive argument, cells that are switched off are left out, so only
		// shown cells are listed.
		return panel.GetComponentsInChildren<DalvorioUITableVisibilityCell>();
	}

	// Each shown cell as "label=state", the state as the cell shows it.
	private static string States( DalvorioUIPanel panel )
	{
		// The order of checks matters: a non-interactable toggle reads Undefined even if its
		// partial indicator is active, and Partial wins over the toggle's on state.
		return string.Join( ", ", Cells( panel ).Select( c => c.m_label.text + "=" + ( !c.m_toggle.interactable ? "Undefined"
			: c.m_partialIndicator.activeSelf ? "Partial" : c.m_toggle.isOn ? "On" : "Off" ) ) );
	}

	private static void Click( DalvorioUIPanel panel, string label )
	{
		var toggle = Cells( panel ).Single( c => c.m_label.text == label ).m_toggle;
		// A left-button click sent straight to the toggle's object, with no raycast, as a pointer
		// click would arrive.
		ExecuteEvents.Execute( toggle.gameObject, new PointerEventData( EventSystem.current ) { button = PointerEventData.InputButton.Left },
			ExecuteEvents.pointerClickHandler );
	}

	private static long[] Hidden( DalvorioFileProxy fileProxy )
	{
		// Hidden means the proxy's own GameObject is inactive; ids are sorted so the comparison
		// doesn't depend on hierarchy order.
		return fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true ).Where( e => !e.gameObject.activeSelf )
			.Select( e => e.m_elementId ).OrderBy( id => id ).ToArray();
	}

	private static DalvorioSavedCriteria SavedCriteria( string path, string itemClass )
	{
		var saved = ScriptableObject.CreateInstance<DalvorioSavedCriteria>();
		// One criterion, item class equal to the given class, saved under the path that the
		// tracked-criteria panel then shows as the cell label.
		saved.Save( new DalvorioCriteriaList { new DalvorioCriteria( DalvorioCriteria.CriteriaType.ItemClass, DalvorioCriteria.ComparisonType.IsEqualTo, itemClass ) }, path, false );
		return saved;
	}

	[Fact]
	public void LevelCellsSwitchTheirLevelsAndShowTheirState()
	{
		var fileProxy = TestScene.Import();
		var panel = Panel<DalvorioUILevelPanel, DalvorioUITableLevelCell>();
		TestScene.Play( fileProxy );
		panel.OnPanelActivated();
		Assert.Equal( "All Levels=On, Doors=On, Furniture=On, Roof=On, Walls=On", States( panel ) );

		Click( panel, "Walls" );
		// The click hides walls 101 and 102 immediately, while the cell states still show the old
		// values until the next frame.
		Assert.Equal( new long[] { 101, 102 }, Hidden( fileProxy ) );
		Host.RunFrame();
		// All Levels is Partial because some levels are on and others off.
		Assert.Equal( "All Levels=Partial, Doors=On, Furniture=On, Roof=On, Walls=Off", States( panel ) );

		// Clicking All Levels while it is Partial turns every level on; clicking it again turns
		// them all off.
		Click( panel, "All Levels" );
		Host.RunFrame();
		Assert.Empty( Hidden( fileProxy ) );
		Assert.Equal( "All Levels=On, Doors=On, Furniture=On, Roof=On, Walls=On", States( panel ) );

		Click( panel, "All Levels" );
		Host.RunFrame();
		Assert.Equal( new long[] { 101, 102, 103, 104, 105 }, Hidden( fileProxy ) );
		Assert.Equal( "All Levels=Off, Doors=Off, Furniture=Off, Roof=Off, Walls=Off", States( panel ) );
	}

	[Fact]
	public void ALevelSharedByTwoFileProxiesIsListedOnceAndSwitchesBoth()
	{
		var fileProxy = TestScene.Import();
		// A second proxy shares the Walls level (element 201) and adds Landscape (element 202).
		var other = TestScene.Import( TestScene.WriteModel( "level|Walls\nlevel|Landscape\n" +
			"element|201|Walls|1,1,1,255||1|1|Wall|east\nelement|202|Landscape|1,1,1,255||1|2|Tree|oak\n" ) );
		var panel = Panel<DalvorioUILevelPanel, DalvorioUITableLevelCell>();
		var sceneManager = TestScene.Play( fileProxy, other );
		panel.OnPanelActivated();
		// The manager merges the levels of both proxies into one sorted list, with Walls listed
		// once.
		Assert.Equal( new[] { "Doors", "Furniture", "Landscape", "Roof", "Walls" }, sceneManager.Levels );
		Assert.Equal( "All Levels=On, Doors=On, Furniture=On, Landscape=On, Roof=On, Walls=On", States( panel ) );

		Click( panel, "Walls" );
		Assert.Equal( new long[] { 101, 102 }, Hidden( fileProxy ) );
		// One click on the shared level hides the walls in both proxies.
		Assert.Equal( new long[] { 201 }, Hidden( other ) );
		Host.RunFrame();
		Assert.Equal( "All Levels=Partial, Doors=On, Furniture=On, Landscape=On, Roof=On, Walls=Off", States( panel ) );
		Click( panel, "Walls" );
		Assert.Empty( Hidden( fileProxy ).Concat( Hidden( other ) ) );
	}

	[Fact]
	public void TrackedCriteriaFromTheSavedCriteriaSwitchFromTheirPanel()
	{
		var fileProxy = TestScene.Import();
		var panel = Panel<DalvorioUITrackedCriteriaPanel, DalvorioUITableTrackedCriteriaCell>();
		// The callback adds two saved criteria to the manager before play starts.
		TestScene.Play( m => m.m_savedCriteria.AddRange( new[] { SavedCriteria( "Structure/Walls", "Wall" ), SavedCriteria( "doors", "Door" ) } ), fileProxy );
		panel.OnPanelActivated();
		// The no-criteria cell is hidden because there are criteria to list.
		Assert.False( panel.m_noCriteriaCell.activeSelf );
		Assert.Equal( "All Tracked Criteria=On, doors=On, Structure/Walls=On", States( panel ) );

		Click( panel, "Structure/Walls" );
		Assert.Equal( new long[] { 101, 102 }, Hidden( fileProxy ) );
		Host.RunFrame();
		Assert.Equal( "All Tracked Criteria=Partial, doors=On, Structure/Walls=Off", States( panel ) );

		Click( panel, "All Tracked Criteria" );
		Host.RunFrame();
		Assert.Empty( Hidden( fileProxy ) );
		Assert.Equal( "All Tracked Criteria=On, doors=On, Structure/Walls=On", States( panel ) );

		// After unregistering, the lookup by name returns null, and the panel lists the remaining
		// criterion only once it is rebuilt.
		DalvorioSceneManager.Instance.UnregisterTrackedCriteria( DalvorioSceneManager.Instance.GetTrackedCriteria( "doors" ) );
		Assert.Null( DalvorioSceneManager.Instance.GetTrackedCriteria( "doors" ) );
		panel.OnPanelActivated();
		Assert.Equal( "All Tracked Criteria=On, Structure/Walls=On", States( panel ) );
	}

	[Fact]
	public void SavedViewCellsMoveTheCameraRigAndResetRestoresTheLens()
	{
		var rig = new GameObject( "Camera Rig" );
		var camera = UIObject( "Camera", rig.transform ).AddComponent<Camera>();
		var handler = rig.AddComponent<DalvorioSavedViewHandler>();
		// Position goes to the rig and rotation to the child camera, so the two are checked on
		// different transforms.
		handler.m_positionTransform = rig.transform;
		handler.m_rotationTransform = camera.transform;
		handler.m_camera = camera;
		var view = new GameObject( "Plan" ).AddComponent<Camera>();
		view.transform.position = new Vector3( 1f, 20f, 3f );
		view.transform.rotation = Quaternion.Euler( 90f, 0f, 0f );
		view.orthographic = true;
		view.orthographicSize = 8f;
		view.fieldOfView = 30f;
		var panel = Panel<DalvorioUISavedViewsPanel, DalvorioUITableSavedViewCell>();
		var sceneManager = TestScene.Play( TestScene.Import() );

		panel.OnPanelActivated();
		// With no saved views, the panel shows its no-criteria cell and hides the table.
		Assert.True( panel.m_noCriteriaCell.activeSelf );
		Assert.False( panel.m_tableView.gameObject.activeSelf );

		sceneManager.m_savedViews.Add( view.transform );
		panel.OnPanelActivated();
		Assert.False( panel.m_noCriteriaCell.activeSelf );
		// A "Reset Camera" cell always comes first, followed by one cell for each saved view.
		Assert.Equal( new[] { "Reset Camera", "Plan" }, Cells( panel ).Select( c => c.m_label.text ) );

		Click( panel, "Plan" );
		Assert.Equal( view.transform.position.ToString(), rig.transform.position.ToString() );
		Assert.Equal( view.transform.rotation.ToString(), camera.transform.rotation.ToString() );
		// Clicking a view copies its orthographic flag, size and field of view as well as its
		// pose.
		Assert.Equal( new object[] { true, 8f, 30f }, new object[] { camera.orthographic, camera.orthographicSize, camera.fieldOfView } );

		Click( panel, "Reset Camera" );
		// Reset puts back false, 5 and 60, Unity's Camera defaults, which are what the rig's
		// camera had before the click.
		Assert.Equal( new object[] { false, 5f, 60f }, new object[] { camera.orthographic, camera.orthographicSize, camera.fieldOfView } );
	}

	[Fact]
	public void LevelStatesAreUndefinedOffPartialOrOn()
	{
		var fileProxy = TestScene.Import( TestScene.WriteModel(
			"level|A\nlevel|B\nlevel|Empty\n" +
			"element|1|A|1,1,1,255||1|1|X|one\nelement|2|A|1,1,1,255||1|2|X|two\nelement|3|B|1,1,1,255||1|3|X|three\n" ) );
		var panel = Panel<DalvorioUILevelPanel, DalvorioUITableLevelCell>();
		var sceneManager = TestScene.Play( fileProxy );
		panel.OnPanelActivated();
		Assert.Equal( "All Levels=On, A=On, B=On, Empty=Undefined", States( panel ) );
		// A level name no proxy knows is also Undefined.
		Assert.Equal( DalvorioSceneManager.EnabledState.Undefined, sceneManager.GetLevelState( "Unknown" ) );

		var elements = fileProxy.GetComponentsInChildren<DalvorioElementProxy>().ToDictionary( e => e.m_elementId );
		elements[1].gameObject.SetActive( false );
		elements[3].gameObject.SetActive( false );
		Host.RunFrame();
		// Level A has one of its two elements off, so it is Partial; B's only element is off, so
		// it is Off; mixed levels make All Levels Partial.
		Assert.Equal( "All Levels=Partial, A=Partial, B=Off, Empty=Undefined", States( panel ) );
	}

	[Fact]
	public void StateChangedEventsFireInTheFrameAfterAChange()
	{
		var fileProxy = TestScene.Import();
		var sceneManager = TestScene.Play( m => m.m_savedCriteria.Add( SavedCriteria( "Walls", "Wall" ) ), fileProxy );
		int levelEvents = 0, criteriaEvents = 0;
		sceneManager.OnLevelStateChanged.AddListener( () => levelEvents++ );
		sceneManager.OnCriteriaStateChanged.AddListener( () => criteriaEvents++ );
		Host.RunFrame();
		// A frame with nothing changed fires neither event.
		Assert.Equal( new[] { 0, 0 }, new[] { levelEvents, criteriaEvents } );

		fileProxy.GetComponentsInChildren<DalvorioElementProxy>().First( e => e.m_elementId == 101 ).gameObject.SetActive( false );
		// Deactivating an element fires nothing at once; the next frame fires each event once.
		Assert.Equal( new[] { 0, 0 }, new[] { levelEvents, criteriaEvents } );
		Host.RunFrame();
		Assert.Equal( new[] { 1, 1 }, new[] { levelEvents, criteriaEvents } );
		// Walls criterion is Partial since 101 is now off while 102 is still on.
		Assert.Equal( DalvorioSceneManager.EnabledState.Partial, sceneManager.GetTrackedCriteria( "Walls" ).GetEnabledState() );
		Host.RunFrame();
		// A frame after that, with no new change, does not fire the events again.
		Assert.Equal( new[] { 1, 1 }, new[] { levelEvents, criteriaEvents } );
	}
}
