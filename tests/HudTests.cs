/*
 * Drives the HUD end to end on the sample room. Play builds the objects a Unity scene would hold,
 * wiring a camera rig, the DalvorioHUDManager, its tool handlers and a tablet with an element info
 * panel, then starts play. Tests then steer the aim with Look, and the mouse, buttons and axes
 * through Host, run frames, and check what the manager and tools left behind: current element,
 * overlay texts, highlight colour, pointer position, measurement lines, drawings and tablet state.
 * Expected hit points are traced from the rig at (5, 1.5, 5) to the room's surfaces.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvorio;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Xunit;
using Mode = DalvorioHUDManager.ControlMode;

// The HUD on the sample room (walls at z 0 and 9.8, roof at y 3, table top at y 0.75), seen from its centre.
public class HudTests
{
	/// <summary>
	/// Set by Play and read by the assertions; each test runs on a new instance, so they never leak
	/// between tests.
	/// </summary>
	DalvorioHUDManager m_hud;
	Camera m_eye;
	/// <summary>
	/// m_aim is the transform whose rotation Look changes: the primary hand in Motion mode, the eye
	/// camera otherwise.
	/// </summary>
	Transform m_hand, m_aim, m_pointer;
	DalvorioHUDOverlay m_overlay;
	DalvorioHUDMeasurementHandler m_measure;
	DalvorioHUDDrawingHandler m_draw;
	DalvorioHUDTablet m_tablet;
	DalvorioUIElementInfoPanel m_info;

	public HudTests()
	{
		TestScene.Reset();
	}

	/// <summary>
	/// Creates a named GameObject, with a RectTransform for UI parts, under the parent with its
	/// local values kept. It returns an existing T when the object already has one, which is what
	/// lets Add&lt;Transform&gt; and Add&lt;RectTransform&gt; work: every GameObject already owns
	/// its transform, and AddComponent cannot add a second.
	/// </summary>
	static T Add<T>( string name, Component parent, bool ui = true ) where T : Component
	{
		var obj = ui ? new GameObject( name, typeof( RectTransform ) ) : new GameObject( name );
		if ( parent != null ) obj.transform.SetParent( parent.transform, false );
		return obj.GetComponent<T>() != null ? obj.GetComponent<T>() : obj.AddComponent<T>();
	}

	// The scene as Unity would hold it: the imported room, a camera rig, the HUD manager and its tools, the tablet; then play.
	void Play( Mode mode, ColliderGenerationMode colliders = ColliderGenerationMode.Box, int maxTextChars = 40 )
	{
		// The collider mode is an import option, so each test picks it before the room is
		// imported.
		var fileProxy = TestScene.Import( null, p => p.Options.m_generateColliders = colliders );
		var rig = Add<Transform>( "Camera Rig", null, false );
		// The rig stands at the room's centre, 1.5 up, and the eye camera is its child at zero
		// local offset, so eye rays start from (5, 1.5, 5).
		rig.position = new Vector3( 5, 1.5f, 5 );
		m_eye = Add<Camera>( "Eye Camera", rig, false );
		m_hud = Add<DalvorioHUDManager>( "HUD", null, false );
		m_hud.m_controlMode = mode;
		m_hud.m_bodyTransform = rig;
		m_hud.m_eyeCamera = m_eye;
		var controller = Add<DalvorioHUDInputMotionController>( "Motion Controller", m_hud, false );
		// The hands begin under the controller; in Motion mode play moves the primary hand under
		// the body transform, as the motion controller test checks.
		controller.m_primaryHand = m_hand = Add<Transform>( "Primary Hand", controller, false );
		controller.m_secondaryHand = Add<Transform>( "Secondary Hand", controller, false );
		m_hud.m_motionController = controller;
		// Mouse and Look modes both aim with the eye camera.
		m_aim = mode == Mode.Motion ? m_hand : m_eye.transform;

		m_overlay = Add<DalvorioHUDOverlay>( "Overlay", null );
		m_overlay.m_line1 = Add<Text>( "Line 1", m_overlay );
		m_overlay.m_line2 = Add<Text>( "Line 2", m_overlay );
		m_overlay.m_outline = Add<Image>( "Outline", m_overlay );
		// Overlay texts longer than this are cut; the truncation test passes 5.
		m_overlay.m_maxTextChars = maxTextChars;
		var overlayHandler = Add<DalvorioHUDOverlayHandler>( "Overlay Handler", m_hud, false );
		overlayHandler.m_overlay = m_overlay;
		var pointerHandler = Add<DalvorioHUDPointerHandler>( "Pointer Handler", m_hud, false );
		pointerHandler.m_pointer = m_pointer = Add<Transform>( "Pointer", null, false );
		m_measure = Add<DalvorioHUDMeasurementHandler>( "Measurement Handler", m_hud, false );
		var label = Add<DalvorioHUDMeasurementLabel>( "Measurement Label", null );
		label.m_labelText = label.gameObject.AddComponent<Text>();
		label.m_bounds = (RectTransform) label.transform;
		m_measure.m_labelPrefab = label.transform;
		m_draw = Add<DalvorioHUDDrawingHandler>( "Drawing Handler", m_hud, false );

		// the tablet: a world space canvas holding the window, its scroll rect holding the panels
		m_tablet = Add<DalvorioHUDTablet>( "Tablet", m_hud, false );
		// The tablet gets a box collider and layer 2, Unity's built-in Ignore Raycast layer.
		m_tablet.gameObject.AddComponent<BoxCollider>();
		m_tablet.gameObject.layer = 2;
		m_tablet.m_canvas = Add<Canvas>( "Canvas", m_tablet );
		m_tablet.m_canvas.renderMode = RenderMode.WorldSpace;
		// The window is given a real size of 400 by 300, since its content and scroll rect stretch
		// to fill it.
		var window = m_tablet.m_window = Add<DalvorioUIWindow>( "Window", m_tablet.m_canvas );
		((RectTransform) window.transform).sizeDelta = new Vector2( 400, 300 );
		window.m_rootCanvas = m_tablet.m_canvas;
		window.m_titleBar = Add<DalvorioUITitleBar>( "Title Bar", window );
		window.m_titleBar.m_titleText = window.m_titleBar.gameObject.AddComponent<Text>();
		window.m_backButton = Add<CanvasGroup>( "Back", window );
		window.m_content = Add<RectTransform>( "Content", window );
		var scrollRect = m_tablet.m_scrollRect = Add<ScrollRect>( "Scroll", window.m_content );
		window.m_scrollRect = (RectTransform) scrollRect.transform;
		// Anchors from 0 to 1 with zero size delta make each rect fill its parent exactly.
		foreach ( var rect in new[] { window.m_content, window.m_scrollRect } )
		{
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.sizeDelta = Vector2.zero;
		}
		scrollRect.verticalScrollbar = Add<Scrollbar>( "Scrollbar", scrollRect );
		window.m_homePanel = Add<DalvorioUIPanel>( "Home", scrollRect );
		// The info panel is pinned to the top of the scroll content with its pivot on its top edge
		// and a height of 1000, so scrolling shows as anchoredPosition.y moving up from 0.
		m_tablet.m_elementInfoPanel = m_info = Add<DalvorioUIElementInfoPanel>( "Element Info", scrollRect );
		m_info.m_rectTransform = (RectTransform) m_info.transform;
		m_info.m_rectTransform.anchorMin = new Vector2( 0, 1 );
		m_info.m_rectTransform.anchorMax = Vector2.one;
		m_info.m_rectTransform.pivot = new Vector2( 0.5f, 1 );
		m_info.m_rectTransform.sizeDelta = new Vector2( 0, 1000 );
		m_info.m_levelInfo = Add<DalvorioHUDTextCell>( "Level", m_info );
		m_info.m_itemName = Add<DalvorioHUDTextCell>( "Class", m_info );
		m_info.m_itemDescription = Add<DalvorioHUDTextCell>( "Description", m_info );
		foreach ( var cell in new[] { m_info.m_levelInfo, m_info.m_itemName, m_info.m_itemDescription } )
		{
			// Each info cell shows its value through the first Text in m_texts, which the tablet
			// tests read.
			cell.m_texts = new List<Text> { cell.gameObject.AddComponent<Text>() };
		}
		m_info.m_propertySpacer = Add<RectTransform>( "Spacer", m_info );
		m_info.m_propertyHeading = Add<RectTransform>( "Heading", m_info );
		m_info.m_propertyTable = Add<TableView>( "Properties", m_info );
		m_info.m_dataSource = m_info.m_propertyTable.gameObject.AddComponent<DalvorioUITableDataSource>();
		// The table's cell prefab has three Text slots and is kept inactive as a template.
		m_info.m_dataSource.m_textCellPrefab = Add<DalvorioHUDTextCell>( "Text Cell", null );
		m_info.m_dataSource.m_textCellPrefab.m_texts = new List<Text> { Add<Text>( "A", m_info.m_dataSource.m_textCellPrefab ), Add<Text>( "B", m_info.m_dataSource.m_textCellPrefab ), Add<Text>( "C", m_info.m_dataSource.m_textCellPrefab ) };
		m_info.m_dataSource.m_textCellPrefab.gameObject.SetActive( false );
		m_info.m_noElementCell = Add<RectTransform>( "No Element", m_info ).gameObject;
		// Both panels start inactive; toggling the tablet is expected to make the element info
		// panel current.
		window.m_homePanel.gameObject.SetActive( false );
		m_info.gameObject.SetActive( false );
		m_hud.m_tablet = m_tablet;

		// Every tool gets its manager reference before play starts, since nothing else in the
		// scene sets it.
		m_hud.m_hudTools = new List<DalvorioHUDManager.HUDTool> { overlayHandler, Add<DalvorioHUDHighlightHandler>( "Highlight Handler", m_hud, false ), pointerHandler, m_measure, m_draw, m_tablet };
		foreach ( var tool in m_hud.m_hudTools )
		{
			tool.m_hudManager = m_hud;
		}
		// The mouse starts at the screen's centre, so in Mouse mode the first ray goes straight
		// ahead like the eye's.
		Host.SetMousePosition( new Vector3( 512, 384 ) );
		// Play is expected to run at least one frame: the far plane and truncation tests assert on
		// the current element and overlay before calling RunFrame.
		TestScene.Play( fileProxy );
	}

	// Turns the control (the eye camera, or the primary hand) to look along the direction, and runs a frame.
	void Look( Vector3 direction )
	{
		// LookRotation turns the aim's forward to the direction: Vector3.forward is +z, toward the
		// north wall at z 9.8, and Vector3.back faces the wall at z 0.
		m_aim.rotation = Quaternion.LookRotation( direction );
		Host.RunFrame();
	}

	/// <summary>
	/// A press is a frame with the button down followed by a frame with it up, so handlers that act
	/// on either edge see it.
	/// </summary>
	static void Press( string button )
	{
		Host.SetButton( button, true );
		Host.RunFrame();
		Host.SetButton( button, false );
		Host.RunFrame();
	}

	/// <summary>
	/// Finds an element by its description; Array.Find returns the first match, or null when none
	/// has it.
	/// </summary>
	static DalvorioElementProxy Element( string description )
	{
		return System.Array.Find( Object.FindObjectsOfType<DalvorioElementProxy>(), e => e.m_itemDescription == description );
	}

	/// <summary>
	/// Each row pairs a control mode with the element its ray reaches, the overlay's two lines
	/// (item class, then description) and the expected hit point.
	/// </summary>
	[Theory]
	[InlineData( Mode.Mouse, ColliderGenerationMode.Box, "Slab", "Roof slab", "(5.00, 3.00, 7.60)" )]
	[InlineData( Mode.Look, ColliderGenerationMode.Mesh, "Wall", "North wall", "(5.00, 1.50, 9.80)" )]
	[InlineData( Mode.Motion, ColliderGenerationMode.Mesh, "Table", "Meeting table", "(2.75, 0.75, 4.50)" )]
	public void TheControlRayShowsTheElementInTheOverlayHighlightsItAndPlacesThePointer( Mode mode, ColliderGenerationMode colliders, string itemClass, string description, string point )
	{
		Play( mode, colliders );
		Host.SetMousePosition( new Vector3( 512, 768 ) ); // top middle of the screen: only the mouse's ray goes up to the roof
		m_hand.localPosition = new Vector3( -2.25f, 0, -0.5f ); // above the table: only the hand's ray goes down to it
		// In Motion mode the hand, now under the rig, sits at (5, 1.5, 5) + (-2.25, 0, -0.5) =
		// (2.75, 1.5, 4.5), so looking down meets the table top at (2.75, 0.75, 4.5); the eye
		// looking forward meets the north wall at (5, 1.5, 9.8).
		Look( mode == Mode.Motion ? Vector3.down : Vector3.forward );

		var element = Element( description );
		Assert.Same( element, m_hud.m_currentElementInfo );
		Assert.True( m_overlay.gameObject.activeSelf );
		Assert.Equal( new[] { itemClass, description }, new[] { m_overlay.m_line1.text, m_overlay.m_line2.text } );
		// Colours are compared through Unity's rounded ToString, so float error in the components
		// cannot fail the match; the outline is expected light grey at 0.7 alpha.
		Assert.Equal( new Color( 200 / 255f, 200 / 255f, 200 / 255f, 0.7f ).ToString(), m_overlay.m_outline.color.ToString() );
		Assert.True( element.IsHighlighted );
		// A highlighted element's renderer material turns magenta.
		Assert.Equal( Color.magenta, element.GetComponentInChildren<MeshRenderer>().material.color );
		// Vector3.ToString rounds to two decimals, so the pointer position is checked to that
		// precision.
		Assert.Equal( point, m_pointer.position.ToString() );
	}

	// Anchored: pressed on one wall, then on the other; normal (held): from the wall pressed on along its normal to the wall facing it.
	[Theory]
	[InlineData( Mode.Look, "[M] HUD - Measure", false )]
	[InlineData( Mode.Motion, "[M] Motion - Measure", false )]
	[InlineData( Mode.Look, "[M] HUD - Measure", true )]
	public void MeasuringFromOneWallToTheOtherLeavesALineLabelledWithTheirDistance( Mode mode, string button, bool hold )
	{
		Play( mode );
		// In the held case measuring starts on the south wall at z 0; otherwise the first press
		// lands on the north wall at z 9.8.
		Look( hold ? Vector3.back : Vector3.forward );
		if ( hold )
		{
			// Holding the button across one frame and then a frame given 0.6 must switch the
			// handler into Normal mode before the button is released.
			Host.SetButton( button, true );
			Host.RunFrame();
			Host.RunFrame( 0.6f );
			Assert.Equal( DalvorioHUDMeasurementHandler.MeasuringMode.Normal, m_measure.m_mode );
		}
		// The press that follows, the turn to the south wall and the second press complete the
		// measurement in all three cases, with the same resulting line.
		Press( button );
		Look( Vector3.back );
		Press( button );

		// Exactly one measurement line must remain; its ends may come in either order, hence the
		// sorted strings.
		var line = Assert.Single( Object.FindObjectsOfType<DalvorioHUDMeasurementLine>() );
		var ends = new[] { line.m_lineRenderer.GetPosition( 0 ), line.m_lineRenderer.GetPosition( 1 ) };
		Assert.Equal( new[] { "(5.00, 1.50, 0.00)", "(5.00, 1.50, 9.80)" }, ends.Select( p => p.ToString() ).OrderBy( p => p ) );
		// The label gives the distance 9.8 − 0 with three decimals and a metre suffix.
		Assert.Equal( "9.800m", line.GetComponentInChildren<DalvorioHUDMeasurementLabel>().m_labelText.text );
		// Once a measurement completes, the handler is back in None.
		Assert.Equal( DalvorioHUDMeasurementHandler.MeasuringMode.None, m_measure.m_mode );
	}

	[Fact]
	public void AMeasurementEndingOnNothingIsDiscarded()
	{
		Play( Mode.Look );
		Look( Vector3.forward );
		Press( "[M] HUD - Measure" );
		// FindObjectsOfType with true counts inactive objects too, so the later empty result means
		// the line was destroyed, not merely hidden.
		Assert.Single( Object.FindObjectsOfType<DalvorioHUDMeasurementLine>( true ) );
		Look( Vector3.right ); // the room has no east wall
		Press( "[M] HUD - Measure" );

		Assert.Empty( Object.FindObjectsOfType<DalvorioHUDMeasurementLine>( true ) );
		Assert.Equal( DalvorioHUDMeasurementHandler.MeasuringMode.None, m_measure.m_mode );
	}

	[Fact]
	public void DrawingAcrossAWallLeavesADrawingOnItThatShowHideAndUndoAct()
	{
		// Drawing needs the wall's exact face, so the import uses mesh colliders.
		Play( Mode.Mouse, ColliderGenerationMode.Mesh );
		// The stroke runs from 100 pixels left of centre to 100 right along the middle row, across
		// the north wall.
		Host.SetMousePosition( new Vector3( 412, 384 ) );
		Host.SetButton( "[M] HUD - Draw", true );
		Host.RunFrame();
		// The button is held for two frames before the mouse moves, then one more frame after,
		// then released.
		Host.RunFrame();
		Host.SetMousePosition( new Vector3( 612, 384 ) );
		Host.RunFrame();
		Host.SetButton( "[M] HUD - Draw", false );
		Host.RunFrame();

		var drawing = Assert.Single( m_draw.m_markupDrawings );
		// The stroke keeps two points, both on the wall's plane at z 9.8.
		Assert.Equal( 2, drawing.m_points.Count );
		Assert.All( drawing.m_points, p => Assert.Equal( 9.8f, p.z, 4 ) );
		var mesh = drawing.GetComponentInChildren<MeshFilter>().sharedMesh;
		Assert.Equal( 4, mesh.vertices.Length );
		// The stroke mesh has four vertices set 0.001 in front of the wall, at z 9.799, on the
		// viewer's side.
		Assert.All( mesh.vertices, v => Assert.Equal( 9.799f, v.z, 4 ) );

		Press( "[M] HUD - Show/Hide Drawings" );
		Assert.False( drawing.gameObject.activeInHierarchy );
		Press( "[M] HUD - Show/Hide Drawings" );
		Assert.True( drawing.gameObject.activeInHierarchy );
		// Undo removes the drawing from the handler's list and destroys its object.
		Press( "[M] HUD - Undo Drawing" );
		Assert.Empty( m_draw.m_markupDrawings );
		// Unity's == reports a destroyed object as null, which Assert.Null on the plain reference
		// would not see.
		Assert.True( drawing == null );
	}

	[Fact]
	public void AFarPlaneHitBeforeAnyColliderTakesTheHitAndNoElement()
	{
		Play( Mode.Look );
		Assert.NotNull( m_hud.m_currentElementInfo );
		// The plane at z 8 with a backward normal faces the eye; looking forward from z 5 meets it
		// at 8, before the wall at 9.8.
		m_hud.SetFarPlane( new Plane( Vector3.back, new Vector3( 0, 0, 8 ) ) );
		Host.RunFrame();

		Assert.Null( m_hud.m_currentElementInfo );
		Assert.False( m_overlay.gameObject.activeSelf );
		// Losing the element also clears the wall's highlight.
		Assert.False( Element( "North wall" ).IsHighlighted );
		Assert.Equal( "(5.00, 1.50, 8.00)", m_pointer.position.ToString() );
	}

	[Fact]
	public void OverlayTextsLongerThanMaxTextCharsAreTruncatedAndLookingAtNothingHidesTheOverlay()
	{
		// With a limit of 5, "Wall" fits and is kept, while "North wall" keeps its first five
		// characters followed by "...".
		Play( Mode.Look, ColliderGenerationMode.Box, 5 );
		Assert.Equal( new[] { "Wall", "North..." }, new[] { m_overlay.m_line1.text, m_overlay.m_line2.text } );

		// Nothing stands east of the rig, so the ray hits nothing: overlay and pointer hide and
		// the highlight clears.
		Look( Vector3.right );
		Assert.False( m_overlay.gameObject.activeSelf );
		Assert.False( m_pointer.gameObject.activeSelf );
		Assert.False( Element( "North wall" ).IsHighlighted );
	}

	[Fact]
	public void TheTabletButtonShowsTheElementInfoOfWhatIsLookedAtAndTheMouseWheelScrollsIt()
	{
		Play( Mode.Look );
		Assert.False( m_tablet.gameObject.activeSelf );
		// The tablet starts inactive; toggling shows it with the info panel filled from the
		// element looked at, the north wall on level Walls.
		Press( "[M] HUD - Toggle Tablet" );

		Assert.True( m_tablet.gameObject.activeSelf );
		Assert.Same( m_info, m_tablet.m_window.m_currentPanel );
		Assert.Equal( new[] { "Walls", "Wall", "North wall" }, new[] { m_info.m_levelInfo, m_info.m_itemName, m_info.m_itemDescription }.Select( c => c.m_texts[0].text ) );
		Assert.Equal( 0f, m_info.m_rectTransform.anchoredPosition.y );

		// A negative wheel step scrolls the panel up: -0.1 moves its anchoredPosition.y from 0 to
		// 30.
		Host.SetAxis( "Mouse ScrollWheel", -0.1f );
		Host.RunFrame();
		Assert.Equal( 30f, m_info.m_rectTransform.anchoredPosition.y, 3 );
	}

	[Fact]
	public void TheMotionControllerTogglesTheTabletOnItsHandUpdatesItAndScrollsIt()
	{
		Play( Mode.Motion );
		// Play has moved the tablet under the secondary hand and the primary hand under the body
		// transform.
		Assert.Equal( "Secondary Hand", m_tablet.transform.parent.name );
		Assert.Same( m_hud.m_bodyTransform, m_hand.parent );
		Press( "[M] Motion - Toggle Tablet" );
		Assert.True( m_tablet.gameObject.activeSelf );

		Look( Vector3.forward );
		// The update button refreshes the panel from the hand's current target, the north wall; a
		// scroll axis of -0.5 then moves the panel to 50.
		Press( "[M] Motion - Update Tablet" );
		Assert.Equal( "North wall", m_info.m_itemDescription.m_texts[0].text );
		Host.SetAxis( "[M] Motion - Tablet Scroll", -0.5f );
		Host.RunFrame();
		Assert.Equal( 50f, m_info.m_rectTransform.anchoredPosition.y, 3 );

		// A second toggle hides the tablet again.
		Press( "[M] Motion - Toggle Tablet" );
		Assert.False( m_tablet.gameObject.activeSelf );
	}
}
