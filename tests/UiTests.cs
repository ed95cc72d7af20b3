/*
 * Tests the desktop overlay UI on a scene assembled in code: Play imports the sample room, places
 * an eye camera and event system, and builds a canvas holding the window, its panels and their
 * wiring; each test then drives it with Host input buttons (Press), synthetic pointer events
 * (Click, Drag) or window rects written to PlayerPrefs. The fields hold what Play built so the
 * tests can reach it. Window rects are written to Stored before Play where a test needs one
 * restored, because the toggle that first shows the window is what applies it.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvorio;
using Tacticsoft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The desktop UI on the sample room (north wall at z 9.8, nothing to the east), seen from its centre by an eye camera
// looking north; the window hangs from the top-left corner of a 1024x768 canvas.
public class UiTests
{
	/// <summary>
	/// Input button names given to Host.SetButton; the overlay reads them as the select click and
	/// the show/hide toggle.
	/// </summary>
	const string Select = "[M] Overlay - Select Element", ToggleUI = "[M] Toggle Overlay UI";
	/// <summary>
	/// Shorthand for anchors and pivots: Up (0,1) is a top-left corner and Right (1,0) a
	/// bottom-right one.
	/// </summary>
	static readonly Vector2 Up = Vector2.up, One = Vector2.one, Right = Vector2.right;
	/// <summary>
	/// Set by Play and read by the tests; m_close, m_corner and m_scrollBar are kept for size, drag
	/// and activity checks.
	/// </summary>
	Canvas m_canvas;
	DalvorioOverlayUI m_overlay;
	DalvorioUIWindow m_window;
	DalvorioUIHomePanel m_home;
	DalvorioUIPanel m_other;
	DalvorioUIElementInfoPanel m_info;
	RectTransform m_close, m_corner, m_scrollBar;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from a freshly reset scene.
	/// </summary>
	public UiTests()
	{
		TestScene.Reset();
	}

	/// <summary>
	/// Builds a UI object, parents it without keeping its world position, and sets its layout in
	/// one step; a null parent leaves a root object, which Play uses for prefabs. T may be
	/// RectTransform itself, in which case the existing component is returned rather than a second
	/// one added.
	/// </summary>
	static T Add<T>( string name, Component parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 size, Vector2 position = default ) where T : Component
	{
		var rect = new GameObject( name, typeof( RectTransform ) ).GetComponent<RectTransform>();
		rect.SetParent( parent?.transform, false );
		(rect.anchorMin, rect.anchorMax, rect.pivot, rect.sizeDelta, rect.anchoredPosition) = (anchorMin, anchorMax, pivot, size, position);
		return rect.GetComponent<T>() ?? rect.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Anchored at both corners with a zero size delta, so it fills its parent.
	/// </summary>
	static T Stretch<T>( string name, Component parent ) where T : Component => Add<T>( name, parent, Vector2.zero, One, One / 2, Vector2.zero );

	/// <summary>
	/// Anchored along the parent's top edge with its pivot at top centre: full parent width and the
	/// given height.
	/// </summary>
	static T AtTop<T>( string name, Component parent, float height ) where T : Component => Add<T>( name, parent, Up, One, new Vector2( 0.5f, 1 ), new Vector2( 0, height ) );

	/// <summary>
	/// A 30-high row with the given number of Text children; InfoTexts reads them back joined with
	/// "|".
	/// </summary>
	static DalvorioHUDTextCell TextCell( string name, Component parent, int texts )
	{
		var cell = AtTop<DalvorioHUDTextCell>( name, parent, 30 );
		cell.m_texts = Enumerable.Range( 0, texts ).Select( i => Stretch<Text>( "Text", cell ) ).ToList();
		return cell;
	}

	// The scene as Unity would hold it: the room imported with box colliders, an eye camera, an event system, and a
	// screen space canvas holding the overlay UI, the (hidden) window and its minimised stand-in; then play.
	void Play( float screenScale = 1 )
	{
		// Box colliders give the selection presses walls to hit.
		var fileProxy = TestScene.Import( null, p => p.Options.m_generateColliders = ColliderGenerationMode.Box );
		// At scale 2 this is 2048x1536 at 192 dpi, the case the canvas scale tests work through.
		Host.SetScreen( (int) (1024 * screenScale), (int) (768 * screenScale), 96 * screenScale );
		var eye = new GameObject( "Eye Camera" ).AddComponent<Camera>();
		// The room's centre at eye height; the default rotation looks along +z, to the north wall.
		eye.transform.position = new Vector3( 5, 1.5f, 5 );
		new GameObject( "EventSystem" ).AddComponent<EventSystem>().gameObject.AddComponent<DalvorioUIDragThresholdScaler>();
		m_canvas = new GameObject( "Canvas", typeof( RectTransform ) ).AddComponent<Canvas>();
		m_overlay = m_canvas.gameObject.AddComponent<DalvorioOverlayUI>();
		m_overlay.m_eyeCamera = eye;
		// Lets the overlay react when the physical canvas scaler changes the canvas scale.
		m_canvas.gameObject.AddComponent<DalvorioUIPhysicalCanvasScaler>().m_onScaleChanged.AddListener( m_overlay.OnCanvasScaleChanged );

		// Anchored and pivoted at the canvas's top-left corner, so anchoredPosition (0,0) puts the
		// window in that corner and a negative y moves it down.
		var window = m_overlay.m_desktopWindow = m_window = Add<DalvorioUIWindow>( "Window", m_canvas, Up, Up, Up, One * 500 );
		window.gameObject.AddComponent<Image>();
		(window.m_parentUI, window.m_rootCanvas, window.m_storedPositionKey) = (m_overlay, m_canvas, "Main");
		var titleBar = window.m_titleBar = AtTop<DalvorioUITitleBar>( "Title Bar", window, 30 );
		titleBar.m_titleText = Stretch<Text>( "Title", titleBar );
		// A 24 square inset 2 from the title bar's top-left; a CanvasGroup so the test can read
		// its interactable flag.
		window.m_backButton = Add<CanvasGroup>( "Back", titleBar, Up, Up, Up, One * 24, new Vector2( 2, -2 ) );
		titleBar.m_backButton = (RectTransform) window.m_backButton.transform;
		window.m_backButton.gameObject.AddComponent<Button>().onClick.AddListener( window.OnBackButtonPressed );
		// The same 24 square inset 2 from the top-right corner; for a window at x 10 it spans x
		// 484 to 508.
		var close = Add<Button>( "Close", titleBar, One, One, One, One * 24, new Vector2( -2, -2 ) );
		titleBar.m_closeButton = window.m_closeButton = m_close = (RectTransform) close.transform;
		close.gameObject.AddComponent<DalvorioUIRectMinSize>().m_minSizeFactor = 0.5f;
		close.onClick.AddListener( () => window.Hide( false ) );
		window.m_content = Stretch<RectTransform>( "Content", window );
		var scrollRect = Stretch<ScrollRect>( "Scroll", window.m_content );
		window.m_scrollRect = (RectTransform) scrollRect.transform;
		// A 20-wide strip down the content's right edge; whether it is active shows whether the
		// current panel overflows the view.
		scrollRect.verticalScrollbar = Add<Scrollbar>( "Scrollbar", window.m_content, Right, One, new Vector2( 1, 0.5f ), new Vector2( 20, 0 ) );
		m_scrollBar = (RectTransform) scrollRect.verticalScrollbar.transform;
		// A 20 square at the window's bottom-right corner.
		var resizer = Add<DalvorioUIResizableWindow>( "Resize Corner", window, Right, Right, Right, One * 20 );
		window.m_resizeCorner = m_corner = (RectTransform) resizer.transform;
		// A root object; AResizeByOutlineBelowTheMinimumSizeStopsAtIt looks for its copy as the
		// canvas's last child.
		resizer.m_outlinePrefab = new GameObject( "Outline", typeof( RectTransform ) ).GetComponent<RectTransform>();
		var minimized = Add<Button>( "Minimized Window", m_canvas, Right / 2, Right / 2, One / 2, new Vector2( 120, 30 ) );
		window.m_minimizedWindow = (RectTransform) minimized.transform;
		minimized.onClick.AddListener( () => window.Show( false ) );

		// Zero high at the top of the scroll view, so its height comes from its content.
		m_info = AtTop<DalvorioUIElementInfoPanel>( "Element Info", scrollRect, 0 );
		m_info.m_panelName = "Element Info";
		(m_info.m_levelInfo, m_info.m_itemName, m_info.m_itemDescription) = (TextCell( "Level", m_info, 1 ), TextCell( "Class", m_info, 1 ), TextCell( "Description", m_info, 1 ));
		(m_info.m_propertySpacer, m_info.m_propertyHeading) = (Stretch<RectTransform>( "Spacer", m_info ), Stretch<RectTransform>( "Heading", m_info ));
		// The property table's rows are built from the three-text prefab, which gives the
		// "Category|Name|Value" rows checked by InfoTexts.
		var source = m_info.m_dataSource = (m_info.m_propertyTable = Stretch<TableView>( "Properties", m_info )).gameObject.AddComponent<DalvorioUITableDataSource>();
		(source.m_tableView, source.m_textCellPrefab) = (m_info.m_propertyTable, TextCell( "Text Cell", null, 3 )); // a prefab
		m_info.m_noElementCell = Stretch<Text>( "No Element", m_info ).gameObject;
		m_other = Stretch<DalvorioUIPanel>( "Other", scrollRect );
		m_other.m_panelName = "Other";

		// the home panel: a grid of buttons 200 high, one a navigation entry (its height as a content size fitter would set it)
		window.m_homePanel = m_home = AtTop<DalvorioUIHomePanel>( "Home", scrollRect, 600 );
		m_home.m_panelName = "Home";
		m_home.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2( 280, 200 );
		var button = m_home.m_buttonPrefab = new GameObject( "Home Button", typeof( RectTransform ) ).AddComponent<DalvorioUIHomePanelButton>();
		(button.m_button, button.m_text) = (button.gameObject.AddComponent<Button>(), Stretch<Text>( "Label", button ));
		button.gameObject.AddComponent<DalvorioUIScrollRectForwarder>().m_scrollRect = scrollRect;
		// Other is listed twice, so the home buttons read "Element Info", "Other", "Other";
		// HomeButton(0) opens the info panel and HomeButton(1) opens Other.
		foreach ( var target in new[] { m_info, m_other, m_other } )
			m_home.m_navigationEntries.Add( new DalvorioUIHomePanel.NavigationEntry { m_buttonName = target.m_panelName, m_targetPanel = target } );
		// Everything starts inactive, including the prefab; pressing ToggleUI is what first shows
		// the window and its home panel.
		foreach ( var hidden in new Component[] { source.m_textCellPrefab, m_home, m_info, m_other, minimized, window } ) hidden.gameObject.SetActive( false );

		// At scale 1, (800,200) lies right of the 500-wide window, so Select presses reach the
		// room rather than the UI.
		Host.SetMousePosition( new Vector3( 800, 200 ) * screenScale );
		TestScene.Play( fileProxy );
	}

	/// <summary>
	/// Down for one frame and up on the next, so the overlay sees the press and the release in
	/// separate frames.
	/// </summary>
	static void Press( string button )
	{
		Host.SetButton( button, true );
		Host.RunFrame();
		Host.SetButton( button, false );
		Host.RunFrame();
	}

	/// <summary>
	/// The delta spans the whole move from the press position.
	/// </summary>
	static PointerEventData Pointer( Vector2 press, Vector2 position ) => new PointerEventData( EventSystem.current ) { pressPosition = press, position = position, delta = position - press };

	/// <summary>
	/// Sends only the click event, with no pointer down or up before it.
	/// </summary>
	static void Click( Component target ) => ExecuteEvents.Execute( target.gameObject, Pointer( default, default ), ExecuteEvents.pointerClickHandler );

	/// <summary>
	/// A drag in one step: begin at from, a single drag event carrying the full delta, then end.
	/// </summary>
	static void Drag( Component target, Vector2 from, Vector2 to )
	{
		var pointer = Pointer( from, from );
		ExecuteEvents.Execute( target.gameObject, pointer, ExecuteEvents.beginDragHandler );
		(pointer.position, pointer.delta) = (to, to - from);
		ExecuteEvents.Execute( target.gameObject, pointer, ExecuteEvents.dragHandler );
		ExecuteEvents.Execute( target.gameObject, pointer, ExecuteEvents.endDragHandler );
	}

	/// <summary>
	/// Stored's PlayerPrefs keys are "DalvorioUIWindow" + one of these + ".Main".
	/// </summary>
	static readonly string[] Keys = { "PosX", "PosY", "Width", "Height" };

	static Rect Stored // under the window's m_storedPositionKey
	{
		get { var v = Keys.Select( k => PlayerPrefs.GetFloat( "DalvorioUIWindow" + k + ".Main" ) ).ToArray(); return new Rect( v[0], v[1], v[2], v[3] ); }
		set { var v = new[] { value.x, value.y, value.width, value.height }; for ( int i = 0; i < 4; i++ ) PlayerPrefs.SetFloat( "DalvorioUIWindow" + Keys[i] + ".Main", v[i] ); }
	}

	RectTransform WindowRect => (RectTransform) m_window.transform;

	/// <summary>
	/// Position and size in canvas units, comparable directly with Stored.
	/// </summary>
	Rect WindowAt => new Rect( WindowRect.anchoredPosition, WindowRect.sizeDelta );

	/// <summary>
	/// The home panel builds its buttons as children in entry order, so the index picks an entry.
	/// </summary>
	Button HomeButton( int index ) => m_home.transform.GetChild( index ).GetComponent<DalvorioUIHomePanelButton>().m_button;

	[Fact]
	public void WindowShowsAtStoredRectNavigatesMovesResizesScrollsHides()
	{
		Stored = new Rect( 10, -20, 500, 500 );
		Play();
		Press( ToggleUI );
		Assert.Equal( new Rect( 10, -20, 500, 500 ), WindowAt );
		Assert.Equal( new[] { "Element Info", "Other", "Other" }, m_home.GetComponentsInChildren<DalvorioUIHomePanelButton>().Select( b => b.m_text.text ) );
		Assert.Equal( ("Home", false, true), (m_window.m_titleBar.m_titleText.text, m_window.m_backButton.interactable, m_scrollBar.gameObject.activeSelf) ); // 600 in a view 472 high
		// Other stretches to the view, so it needs no scroll bar, and a panel other than Home
		// enables the back button.
		Click( HomeButton( 1 ) );
		Assert.Same( m_other, m_window.m_currentPanel );
		Assert.Equal( ("Other", true, false), (m_window.m_titleBar.m_titleText.text, m_window.m_backButton.interactable, m_scrollBar.gameObject.activeSelf) );
		Click( m_window.m_backButton );
		Assert.Same( m_home, m_window.m_currentPanel );
		Assert.Equal( ("Home", false, true), (m_window.m_titleBar.m_titleText.text, m_window.m_backButton.interactable, m_scrollBar.gameObject.activeSelf) );
		Host.RunFrame();

		// a drag on a button scrolls the panel; on the title bar it moves the window, unless it starts on its close button
		Drag( HomeButton( 0 ), new Vector2( 200, 300 ), new Vector2( 200, 400 ) );
		// The button's forwarder hands the 100-pixel upward drag to the scroll rect, which moves
		// the home panel up by 100.
		Assert.Equal( 100, m_home.m_rectTransform.anchoredPosition.y, 3 );
		// With the window at (10,-20) the title bar covers screen y 718 to 748, and x 490 falls on
		// the close button (484 to 508), so the window stays put.
		Drag( m_window.m_titleBar, new Vector2( 490, 735 ), new Vector2( 540, 680 ) );
		Assert.Equal( new Vector2( 10, -20 ), WindowRect.anchoredPosition );
		// Starting at x 250 on the title bar, the (50,-55) move takes the window from (10,-20) to
		// (60,-75), and the rect is stored straight away.
		Drag( m_window.m_titleBar, new Vector2( 250, 735 ), new Vector2( 300, 680 ) );
		Assert.Equal( new Rect( 60, -75, 500, 500 ), Stored );
		// resized live taller than the panel: no scroll bar
		m_corner.GetComponent<DalvorioUIResizableWindow>().m_liveResizing = true;
		// The window's bottom sits at screen y 193, so (550,200) is on the corner; dragging 190
		// pixels down grows the height from 500 to 690.
		Drag( m_corner, new Vector2( 550, 200 ), new Vector2( 550, 10 ) );
		Host.RunFrame();
		Assert.Equal( new Rect( 60, -75, 500, 690 ), Stored );
		// Taller than the 600-high home panel, so the panel fits and the scroll bar goes away.
		Assert.Equal( (false, 500f), (m_scrollBar.gameObject.activeSelf, m_window.m_scrollRect.rect.width) );

		// Close hides without minimising; after the window is moved, the next toggle restores the
		// stored (60,-75,500,690) rather than keeping (0,0).
		Click( m_close );
		Assert.False( m_window.IsVisible() || m_window.IsMinimized() );
		WindowRect.anchoredPosition = Vector2.zero;
		Press( ToggleUI );
		Assert.Equal( new Rect( 60, -75, 500, 690 ), WindowAt );
		m_window.Hide( true );
		Assert.True( m_window.IsMinimized() );
		Click( m_window.m_minimizedWindow );
		Assert.True( m_window.IsVisible() && !m_window.IsMinimized() );
	}

	string[] InfoTexts => m_info.GetComponentsInChildren<DalvorioHUDTextCell>().Select( c => string.Join( "|", c.m_texts.Select( t => t.text ) ) ).ToArray();

	[Fact]
	public void ElementInfoPanelShowsAndFollowsTheSelection()
	{
		Play();
		Press( ToggleUI );
		// Selected while the panel is still closed; opening the panel must show the selection that
		// already exists.
		Press( Select ); // the north wall, before the panel is open
		Click( HomeButton( 0 ) );
		Assert.Equal( new[] { "Walls", "Wall", "North wall", "Category|Name|Value", "Material|Finish|Plaster", "Dimensions|Height|3", "Dimensions|Width|10" }, InfoTexts );
		Assert.False( m_info.m_noElementCell.activeSelf );
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.back );
		Press( Select ); // the south wall
		Assert.Equal( new[] { "Walls", "Wall", "South wall", "Category|Name|Value", "Material|Finish|Brick", "Dimensions|Height|3" }, InfoTexts );
		// Looking east, the ray finds nothing: the table empties, the "no element" cell shows and
		// the property heading hides.
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.right );
		Press( Select ); // nothing
		Assert.Empty( InfoTexts );
		Assert.Equal( (true, false), (m_info.m_noElementCell.activeSelf, m_info.m_propertyHeading.gameObject.activeSelf) );
	}

	[Fact]
	public void ClickSelectsAndHighlightsAgainOrOnNothingDeselectsOverUINothing()
	{
		Play();
		Press( Select );
		var wall = (DalvorioElementProxy) m_overlay.SelectedElement;
		var renderer = wall.GetComponentInChildren<Renderer>();
		// The selected wall's renderer is given a magenta highlight.
		Assert.Equal( ("North wall", Color.magenta), (wall.ItemDescription, renderer.sharedMaterial.color) );
		// Selecting the already-selected element again deselects it.
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		var material = renderer.sharedMaterial;
		Assert.Equal( "RGBA(200, 200, 200, 255)", material.name ); // the shared one, not its highlighted copy
		// Reselects the wall; turning east and clicking nothing must deselect it and put the
		// shared material back.
		Press( Select );
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.right );
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		Assert.Same( material, renderer.sharedMaterial );
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.identity;
		Press( Select );
		// A collider with no element above it: hitting it deselects rather than selecting
		// something.
		var box = new GameObject( "Box" ).AddComponent<BoxCollider>(); // a root object, no element
		box.transform.position = m_overlay.m_eyeCamera.transform.position + Vector3.left;
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.left );
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );

		m_overlay.m_eyeCamera.transform.rotation = Quaternion.identity;
		Press( ToggleUI );
		// While the window is shown, a click over it is taken by the UI and selects nothing.
		Host.SetMousePosition( new Vector3( 300, 500 ) ); // over the window, over the north wall
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		Press( ToggleUI );
		Press( Select );
		Assert.Same( wall, m_overlay.SelectedElement );
	}

	// A move of 15 pixels: past the drag threshold of 10 pixels at 96 dpi, not past it at 192 dpi.
	[Theory]
	[InlineData( 1, false )]
	[InlineData( 2, true )]
	public void ADragPastTheThresholdSelectsNothing( float screenScale, bool selected )
	{
		Play( screenScale );
		Host.SetButton( Select, true );
		Host.RunFrame();
		// A move of (12,9) is 15 pixels, past a threshold of 10 but not of 20.
		Host.SetMousePosition( Input.mousePosition + new Vector3( 12, 9 ) );
		Host.RunFrame();
		Host.SetButton( Select, false );
		Host.RunFrame();
		Assert.Equal( selected, m_overlay.SelectedElement != null );
	}

	// 2048x1536 at 192 dpi: 13.3 inches across, clamped to 9 of the reference 12, a physical scale of 0.75 and a canvas
	// scale of 0.75 * 192 / 72 points = 2.
	[Fact]
	public void CanvasScaleFollowsScreenSizeAndDpiDragThresholdTheDpi()
	{
		Play( 2 );
		// The threshold is 20 here, double the 10 used at 96 dpi.
		Assert.Equal( (2f, 75f, 20), (m_canvas.scaleFactor, m_canvas.referencePixelsPerUnit, EventSystem.current.pixelDragThreshold) );
		Assert.Equal( new Vector2( 1024, 768 ), ((RectTransform) m_canvas.transform).rect.size );
		// The canvas scale's physical factor, 0.75, is not below the button's minimum factor of
		// 0.5, so the button keeps its 24 square.
		Assert.Equal( One * 24, m_close.sizeDelta ); // 0.75 is not below its 0.5
		Press( ToggleUI );
		// World position (0,1536) is the top-left corner of the 1536-high screen.
		Assert.Equal( (new Rect( 0, 0, 500, 500 ), new Vector3( 0, 1536 )), (WindowAt, WindowRect.position) );
	}

	// 800x600 at 192 dpi: 5.2 inches across, a physical scale of 0.434.
	[Fact]
	public void CanvasScaleBelowARectsMinimumFactorGrowsItAndTheTitleBar()
	{
		Play( 2 );
		Host.SetScreen( 800, 600, 192 );
		Host.RunFrame();
		// The physical scale comes from the screen diagonal: 800x600 is 1000 pixels, 5.2 inches at
		// 192 dpi, 0.434 of the 12 reference inches; below the 0.5 minimum, the button grows to 24
		// * 0.5 / 0.434, about 27.6.
		float physical = 1000f / 192 / 12, size = 24 * 0.5f / physical;
		Assert.Equal( physical * 192 / 72, m_canvas.scaleFactor, 4 );
		Assert.Equal( size, m_close.sizeDelta.x, 3 );
		// The title bar keeps a 2-pixel inset above and below the grown button.
		Assert.Equal( size + 4, ((RectTransform) m_window.m_titleBar.transform).sizeDelta.y, 3 );
	}

	[Fact]
	public void AStoredRectLargerThanTheCanvasIsClampedToIt()
	{
		Stored = new Rect( 300, -200, 2000, 600 );
		Play();
		Press( ToggleUI );
		// The width is clamped to the canvas's 1024, which moves x to 0; y becomes -168, so the
		// 600-high rect still fits the 768-high canvas.
		Assert.Equal( new Rect( 0, -168, 1024, 600 ), WindowAt );
	}

	[Fact]
	public void AResizeByOutlineBelowTheMinimumSizeStopsAtIt()
	{
		Play();
		Press( ToggleUI );
		Host.RunFrame();
		// The window's bottom-right corner is at screen (500,268), so the press lands on the
		// resize corner; the pointer position asks for a size below the minimum.
		var pointer = Pointer( new Vector2( 490, 278 ), new Vector2( 100, 700 ) );
		ExecuteEvents.Execute( m_corner.gameObject, pointer, ExecuteEvents.pointerDownHandler );
		ExecuteEvents.Execute( m_corner.gameObject, pointer, ExecuteEvents.dragHandler );
		var outline = (RectTransform) m_canvas.transform.GetChild( m_canvas.transform.childCount - 1 );
		// During the drag only the outline resizes, stopping at the 160x100 minimum; the window
		// keeps its 500 square.
		Assert.Equal( (new Vector2( 160, 100 ), One * 500), (outline.sizeDelta, WindowRect.sizeDelta) );
		ExecuteEvents.Execute( m_corner.gameObject, pointer, ExecuteEvents.pointerUpHandler );
		ExecuteEvents.Execute( m_corner.gameObject, pointer, ExecuteEvents.endDragHandler );
		Host.RunFrame();
		// Only on release is the outline's size applied, stored, and the outline destroyed.
		Assert.Equal( (new Rect( 0, 0, 160, 100 ), new Rect( 0, 0, 160, 100 )), (Stored, WindowAt) );
		Assert.True( outline == null );
	}

	// Two label rows (labels of 11 and 4 characters of 7 pixels) and a height fitter over two texts, on a 1024 wide canvas.
	[Fact]
	public void LabelRowsShareTheWidestLabelHeightFitterTakesTheTallestTruncateLabelFits()
	{
		var canvas = new GameObject( "Canvas", typeof( RectTransform ) ).AddComponent<Canvas>();
		var rows = new[] { "Length (m):", "Name" }.Select( label =>
		{
			var row = AtTop<DalvorioUILabelLayoutGroup>( "Row", canvas, 30 );
			(row.m_labelGroupParent, row.m_padding) = (canvas.transform, new RectOffset( 5, 5, 2, 2 ));
			var text = Stretch<Text>( "Label", row );
			text.text = label;
			(row.m_label, row.m_content) = (text.rectTransform, Stretch<RectTransform>( "Content", row ));
			return row;
		} ).ToList();
		var fitter = Stretch<DalvorioUIHeightFitter>( "Fitter", canvas );
		var lines = Stretch<Text>( "Lines", fitter );
		lines.text = "a\nb\nc";
		(fitter.m_padding, fitter.m_uiObjects) = (4, new List<RectTransform> { rows[0].m_label, lines.rectTransform });
		var toggle = Stretch<DalvorioUIToggle>( "Toggle", canvas );
		int toggled = 0;
		toggle.onToggled.AddListener( () => toggled++ );
		Host.EnterPlayMode();
		Host.RunFrame();

		foreach ( var row in rows )
			Assert.Equal( (77f, new Vector2( 5 + 77 + 10, 2 ), new Vector2( -5, -2 )), (row.m_label.rect.width, row.m_content.offsetMin, row.m_content.offsetMax) );
		rows[1].m_label.GetComponent<Text>().text = "Description:"; // 84 pixels, wider than the row laid out before it
		Host.RunFrame();
		// Labels under the same label group parent share the widest width, so the row laid out
		// earlier widens too.
		Assert.Equal( new[] { 84f, 84f }, rows.Select( row => row.m_label.rect.width ) );
		// The fitter takes the taller of its objects: three lines of 14 at 1.15 line spacing, plus
		// its padding of 4.
		Assert.Equal( 3 * 14 * 1.15f + 4, LayoutUtility.GetPreferredHeight( (RectTransform) fitter.transform ), 3 );
		Click( toggle );
		Assert.Equal( (1, false), (toggled, toggle.isOn) ); // DalvorioUIToggle only reports the click

		var hello = new GUIContent( "Hello world" ); // 77 pixels
		Assert.Same( hello, DalvorioUtility.TruncateLabel( hello, 80 ) );
		// Keeps the longest leading part that fits at 7 pixels a character: "Hello" is 35 within
		// 40, "He" is 14 within 20, and nothing fits in 5.
		Assert.Equal( new[] { "Hello", "He", "" }, new[] { 40, 20, 5 }.Select( width => DalvorioUtility.TruncateLabel( hello, width ).text ) );
	}
}
