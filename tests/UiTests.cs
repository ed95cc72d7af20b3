using System.Collections.Generic;
using System.Linq;
using Dalvorio;
using Tacticsoft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The desktop UI on the sample room (north wall at z 9.8, nothing to the east), seen from its centre
// by an eye camera looking north; the window hangs from the canvas's top-left corner.
public class UiTests
{
	const string Select = "[M] Overlay - Select Element", ToggleUI = "[M] Toggle Overlay UI";
	const string PosX = "DalvorioUIWindowPosX.Main", PosY = "DalvorioUIWindowPosY.Main", Width = "DalvorioUIWindowWidth.Main", Height = "DalvorioUIWindowHeight.Main";
	Canvas m_canvas;
	DalvorioOverlayUI m_overlay;
	DalvorioUIWindow m_window;
	DalvorioUIHomePanel m_home;
	DalvorioUIPanel m_other;
	DalvorioUIElementInfoPanel m_info;
	Button m_close;
	RectTransform m_corner, m_scrollBar;

	public UiTests()
	{
		TestScene.Reset();
	}

	static T Add<T>( string name, Component parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 size, Vector2 position = default ) where T : Component
	{
		var rect = new GameObject( name, typeof( RectTransform ) ).GetComponent<RectTransform>();
		if ( parent != null ) rect.SetParent( parent.transform, false );
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.pivot = pivot;
		rect.sizeDelta = size;
		rect.anchoredPosition = position;
		return rect.GetComponent<T>() ?? rect.gameObject.AddComponent<T>();
	}

	static T Stretch<T>( string name, Component parent ) where T : Component => Add<T>( name, parent, Vector2.zero, Vector2.one, Vector2.one / 2, Vector2.zero );

	static T TopLeft<T>( string name, Component parent, float size ) where T : Component => Add<T>( name, parent, Vector2.up, Vector2.up, Vector2.up, Vector2.one * size );

	static DalvorioHUDTextCell TextCell( string name, Component parent, int texts )
	{
		var cell = Add<DalvorioHUDTextCell>( name, parent, Vector2.up, Vector2.one, new Vector2( 0.5f, 1 ), new Vector2( 0, 30 ) );
		cell.m_texts = new List<Text>();
		for ( int i = 0; i < texts; i++ ) cell.m_texts.Add( Stretch<Text>( "Text", cell ) );
		return cell;
	}

	// The scene as Unity would hold it: the imported room, an eye camera, an event system, and a screen space canvas
	// holding the (hidden) window, its minimised stand-in, and the overlay UI; then play.
	void Play( float screenScale = 1, float minSizeFactor = 0.5f )
	{
		var fileProxy = TestScene.Import( null, p => p.Options.m_generateColliders = ColliderGenerationMode.Box );
		Host.SetScreen( (int) (1024 * screenScale), (int) (768 * screenScale), 96 * screenScale );
		var eye = new GameObject( "Eye Camera" ).AddComponent<Camera>();
		eye.transform.position = new Vector3( 5, 1.5f, 5 );
		new GameObject( "EventSystem" ).AddComponent<EventSystem>().gameObject.AddComponent<DalvorioUIDragThresholdScaler>();

		m_canvas = new GameObject( "Canvas", typeof( RectTransform ) ).AddComponent<Canvas>();
		var scaler = m_canvas.gameObject.AddComponent<DalvorioUIPhysicalCanvasScaler>();
		m_overlay = m_canvas.gameObject.AddComponent<DalvorioOverlayUI>();
		m_overlay.m_eyeCamera = eye;
		scaler.m_onScaleChanged.AddListener( m_overlay.OnCanvasScaleChanged );

		var window = m_overlay.m_desktopWindow = m_window = TopLeft<DalvorioUIWindow>( "Window", m_canvas, 500 );
		window.gameObject.AddComponent<Image>();
		window.m_parentUI = m_overlay;
		window.m_rootCanvas = m_canvas;
		window.m_storedPositionKey = "Main";
		var titleBar = window.m_titleBar = Add<DalvorioUITitleBar>( "Title Bar", window, Vector2.up, Vector2.one, new Vector2( 0.5f, 1 ), new Vector2( 0, 30 ) );
		titleBar.gameObject.AddComponent<Image>();
		titleBar.m_titleText = Stretch<Text>( "Title", titleBar );
		window.m_backButton = Add<CanvasGroup>( "Back", titleBar, Vector2.up, Vector2.up, Vector2.up, new Vector2( 24, 24 ), new Vector2( 2, -2 ) );
		titleBar.m_backButton = (RectTransform) window.m_backButton.transform;
		window.m_backButton.gameObject.AddComponent<Image>();
		window.m_backButton.gameObject.AddComponent<Button>().onClick.AddListener( window.OnBackButtonPressed );
		m_close = Add<Button>( "Close", titleBar, Vector2.one, Vector2.one, Vector2.one, new Vector2( 24, 24 ), new Vector2( -2, -2 ) );
		titleBar.m_closeButton = window.m_closeButton = (RectTransform) m_close.transform;
		m_close.gameObject.AddComponent<Image>();
		m_close.gameObject.AddComponent<DalvorioUIRectMinSize>().m_minSizeFactor = minSizeFactor;
		m_close.onClick.AddListener( () => window.Hide( false ) );
		window.m_content = Stretch<RectTransform>( "Content", window );
		var scrollRect = Stretch<ScrollRect>( "Scroll", window.m_content );
		scrollRect.gameObject.AddComponent<Image>();
		window.m_scrollRect = (RectTransform) scrollRect.transform;
		scrollRect.verticalScrollbar = Add<Scrollbar>( "Scrollbar", window.m_content, Vector2.right, Vector2.one, new Vector2( 1, 0.5f ), new Vector2( 20, 0 ) );
		m_scrollBar = (RectTransform) scrollRect.verticalScrollbar.transform;
		var resizer = Add<DalvorioUIResizableWindow>( "Resize Corner", window, Vector2.right, Vector2.right, Vector2.right, new Vector2( 20, 20 ) );
		window.m_resizeCorner = m_corner = (RectTransform) resizer.transform;
		resizer.gameObject.AddComponent<Image>();
		resizer.m_outlinePrefab = new GameObject( "Outline", typeof( RectTransform ) ).GetComponent<RectTransform>();
		var minimized = Add<Button>( "Minimized Window", m_canvas, new Vector2( 0.5f, 0 ), new Vector2( 0.5f, 0 ), Vector2.one / 2, new Vector2( 120, 30 ) );
		window.m_minimizedWindow = (RectTransform) minimized.transform;
		minimized.onClick.AddListener( () => window.Show( false ) );

		m_info = Add<DalvorioUIElementInfoPanel>( "Element Info", scrollRect, Vector2.up, Vector2.one, new Vector2( 0.5f, 1 ), Vector2.zero );
		m_info.m_panelName = "Element Info";
		m_info.m_levelInfo = TextCell( "Level", m_info, 1 );
		m_info.m_itemName = TextCell( "Class", m_info, 1 );
		m_info.m_itemDescription = TextCell( "Description", m_info, 1 );
		m_info.m_propertySpacer = Stretch<RectTransform>( "Spacer", m_info );
		m_info.m_propertyHeading = Stretch<RectTransform>( "Heading", m_info );
		m_info.m_propertyTable = Stretch<TableView>( "Properties", m_info );
		m_info.m_dataSource = m_info.m_propertyTable.gameObject.AddComponent<DalvorioUITableDataSource>();
		m_info.m_dataSource.m_tableView = m_info.m_propertyTable;
		m_info.m_dataSource.m_textCellPrefab = TextCell( "Text Cell", null, 3 );
		m_info.m_dataSource.m_textCellPrefab.gameObject.SetActive( false );
		m_info.m_noElementCell = Stretch<Text>( "No Element", m_info ).gameObject;
		m_other = Stretch<DalvorioUIPanel>( "Other", scrollRect );
		m_other.m_panelName = "Other";

		// the home panel: a grid of buttons, one a navigation entry, each cell 200 high; its content size fitter's height
		m_home = Add<DalvorioUIHomePanel>( "Home", scrollRect, Vector2.up, Vector2.one, new Vector2( 0.5f, 1 ), new Vector2( 0, 600 ) );
		m_home.m_panelName = "Home";
		window.m_homePanel = m_home;
		m_home.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2( 280, 200 );
		var button = new GameObject( "Home Button", typeof( RectTransform ) ).AddComponent<DalvorioUIHomePanelButton>();
		button.m_button = button.gameObject.AddComponent<Button>();
		button.m_text = Stretch<Text>( "Label", button );
		button.gameObject.AddComponent<DalvorioUIScrollRectForwarder>().m_scrollRect = scrollRect;
		m_home.m_buttonPrefab = button;
		foreach ( var target in new DalvorioUIPanel[] { m_info, m_other, m_other } )
		{
			m_home.m_navigationEntries.Add( new DalvorioUIHomePanel.NavigationEntry { m_buttonName = target.m_panelName, m_targetPanel = target } );
		}
		foreach ( var panel in new DalvorioUIPanel[] { m_home, m_info, m_other } ) panel.gameObject.SetActive( false );
		minimized.gameObject.SetActive( false );
		window.gameObject.SetActive( false );

		Host.SetMousePosition( new Vector3( 800, 200 ) * screenScale );
		TestScene.Play( fileProxy );
	}

	static void Press( string button )
	{
		Host.SetButton( button, true );
		Host.RunFrame();
		Host.SetButton( button, false );
		Host.RunFrame();
	}

	static PointerEventData Pointer( Vector2 press, Vector2 position = default ) => new PointerEventData( EventSystem.current ) { pressPosition = press, position = position, delta = position - press };

	static void Click( Component target ) => ExecuteEvents.Execute( target.gameObject, Pointer( default ), ExecuteEvents.pointerClickHandler );

	RectTransform WindowRect => (RectTransform) m_window.transform;

	Rect Stored => new Rect( PlayerPrefs.GetFloat( PosX ), PlayerPrefs.GetFloat( PosY ), PlayerPrefs.GetFloat( Width ), PlayerPrefs.GetFloat( Height ) );

	static void Store( Rect rect )
	{
		PlayerPrefs.SetFloat( PosX, rect.x );
		PlayerPrefs.SetFloat( PosY, rect.y );
		PlayerPrefs.SetFloat( Width, rect.width );
		PlayerPrefs.SetFloat( Height, rect.height );
	}

	Rect WindowRectNow => new Rect( WindowRect.anchoredPosition, WindowRect.sizeDelta );

	Button HomeButton( int index ) => m_home.transform.GetChild( index ).GetComponent<DalvorioUIHomePanelButton>().m_button;

	// As the event system sends a drag: down, begin, drag, up, end.
	static void Drag( Component target, Vector2 from, Vector2 to )
	{
		var pointer = Pointer( from, from );
		var obj = target.gameObject;
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.pointerDownHandler );
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.initializePotentialDrag );
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.beginDragHandler );
		pointer.position = to;
		pointer.delta = to - from;
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.dragHandler );
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.pointerUpHandler );
		ExecuteEvents.Execute( obj, pointer, ExecuteEvents.endDragHandler );
	}

	[Fact]
	public void TheWindowShowsAtItsStoredRectNavigatesItsPanelsMovesResizesScrollsAndHides()
	{
		Store( new Rect( 10, -20, 500, 500 ) );
		Play();
		Press( ToggleUI );
		Assert.Equal( new Rect( 10, -20, 500, 500 ), WindowRectNow );
		Assert.Equal( "Home", m_window.m_titleBar.m_titleText.text );
		Assert.Equal( new[] { "Element Info", "Other", "Other" }, m_home.GetComponentsInChildren<DalvorioUIHomePanelButton>().Select( b => b.m_text.text ) );
		Assert.False( m_window.m_backButton.interactable );
		Assert.True( m_scrollBar.gameObject.activeSelf ); // 3 rows of 200 in a view 472 high
		Assert.Equal( 480, m_window.m_scrollRect.rect.width );

		Click( HomeButton( 1 ) );
		Assert.Same( m_other, m_window.m_currentPanel );
		Assert.False( m_home.gameObject.activeSelf );
		Assert.Equal( "Other", m_window.m_titleBar.m_titleText.text );
		Assert.True( m_window.m_backButton.interactable );
		Click( m_window.m_backButton );
		Assert.Same( m_home, m_window.m_currentPanel );
		Assert.False( m_window.m_backButton.interactable );
		Host.RunFrame();

		// a drag on a button scrolls the panel; on the title bar it moves the window, unless it starts on its close button
		Drag( HomeButton( 0 ), new Vector2( 200, 300 ), new Vector2( 200, 400 ) );
		Assert.Equal( 100, m_home.m_rectTransform.anchoredPosition.y, 3 );
		Drag( m_window.m_titleBar, new Vector2( 490, 735 ), new Vector2( 540, 680 ) );
		Assert.Equal( new Vector2( 10, -20 ), WindowRect.anchoredPosition );
		Drag( m_window.m_titleBar, new Vector2( 250, 735 ), new Vector2( 300, 680 ) );
		Assert.Equal( new Rect( 60, -75, 500, 500 ), Stored );
		// resized live taller than the panel: the scroll bar goes
		m_corner.GetComponent<DalvorioUIResizableWindow>().m_liveResizing = true;
		Drag( m_corner, new Vector2( 550, 200 ), new Vector2( 550, 10 ) );
		Host.RunFrame();
		Assert.Equal( new Rect( 60, -75, 500, 690 ), Stored );
		Assert.False( m_scrollBar.gameObject.activeSelf );
		Assert.Equal( 500, m_window.m_scrollRect.rect.width );

		Click( m_close );
		Assert.False( m_window.IsVisible() || m_window.IsMinimized() );
		WindowRect.anchoredPosition = Vector2.zero;
		Press( ToggleUI );
		Assert.Equal( new Rect( 60, -75, 500, 690 ), WindowRectNow );
		m_window.Hide( true );
		Assert.True( m_window.IsMinimized() );
		Click( m_window.m_minimizedWindow );
		Assert.True( m_window.IsVisible() && !m_window.IsMinimized() );
	}

	string[] InfoTexts => m_info.GetComponentsInChildren<DalvorioHUDTextCell>().Select( c => string.Join( "|", c.m_texts.Select( t => t.text ) ) ).ToArray();

	[Fact]
	public void TheElementInfoPanelShowsTheSelectedElementAndFollowsTheSelection()
	{
		Play();
		Press( ToggleUI );
		Press( Select ); // the north wall, before the panel is open
		Click( HomeButton( 0 ) );
		Assert.Equal( new[] { "Walls", "Wall", "North wall", "Category|Name|Value", "Material|Finish|Plaster", "Dimensions|Height|3", "Dimensions|Width|10" }, InfoTexts );
		Assert.False( m_info.m_noElementCell.activeSelf );
		Assert.True( m_info.m_propertyHeading.gameObject.activeSelf );

		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.back );
		Press( Select ); // the south wall
		Assert.Equal( new[] { "Walls", "Wall", "South wall", "Category|Name|Value", "Material|Finish|Brick", "Dimensions|Height|3" }, InfoTexts );
		m_overlay.SelectedElement = null;
		Assert.Empty( InfoTexts );
		Assert.True( m_info.m_noElementCell.activeSelf );
		Assert.False( m_info.m_propertyHeading.gameObject.activeSelf );
	}

	[Fact]
	public void AClickSelectsAndHighlightsAnElementAgainOrOnNothingDeselectsAndOverTheWindowSelectsNothing()
	{
		Play();
		Press( Select );
		var wall = m_overlay.SelectedElement;
		Assert.Equal( "North wall", ((DalvorioElementProxy) wall).ItemDescription );
		var renderer = wall.GetComponentInChildren<Renderer>();
		Assert.Equal( Color.magenta, renderer.sharedMaterial.color );
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		var material = renderer.sharedMaterial;
		Assert.Equal( "RGBA(200, 200, 200, 255)", material.name ); // the shared one, not its highlighted copy

		Press( Select );
		m_overlay.m_eyeCamera.transform.rotation = Quaternion.LookRotation( Vector3.right );
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		Assert.Same( material, renderer.sharedMaterial );

		m_overlay.m_eyeCamera.transform.rotation = Quaternion.identity;
		Press( ToggleUI );
		Host.SetMousePosition( new Vector3( 300, 500 ) ); // over the window, over the north wall
		Press( Select );
		Assert.Null( m_overlay.SelectedElement );
		Press( ToggleUI );
		Assert.False( m_window.IsVisible() );
		Press( Select );
		Assert.NotNull( m_overlay.SelectedElement );
	}

	// The drag threshold is 10 pixels at 96 dpi, scaled with the screen's dpi.
	[Theory]
	[InlineData( 1, false )]
	[InlineData( 2, true )]
	public void ADragPastTheThresholdSelectsNothing( float screenScale, bool selected )
	{
		Play( screenScale );
		Host.SetButton( Select, true );
		Host.RunFrame();
		Host.SetMousePosition( Input.mousePosition + new Vector3( 12, 9 ) );
		Host.RunFrame();
		Host.SetButton( Select, false );
		Host.RunFrame();
		Assert.Equal( selected, m_overlay.SelectedElement != null );
	}

	// At 2048x1536 and 192 dpi the screen is 13.3 inches across, clamped to 9 of the reference 12: a physical scale of 0.75
	// and a canvas scale of 0.75 * 192 / 72 points = 2.
	[Fact]
	public void ThePhysicalCanvasScalerScalesTheCanvasByTheScreensDpiAndSizeAndTheDragThresholdByItsDpi()
	{
		Play( 2 );
		Assert.Equal( 2, m_canvas.scaleFactor, 4 );
		Assert.Equal( 75, m_canvas.referencePixelsPerUnit, 4 );
		Assert.Equal( new Vector2( 1024, 768 ), ((RectTransform) m_canvas.transform).rect.size );
		Assert.Equal( 20, EventSystem.current.pixelDragThreshold );
		Assert.Equal( new Vector2( 24, 24 ), m_window.m_closeButton.sizeDelta ); // 0.75 is not below its 0.5
		Press( ToggleUI );
		Assert.Equal( new Rect( 0, 0, 500, 500 ), WindowRectNow );
		Assert.Equal( new Vector3( 0, 1536 ), WindowRect.position );
	}

	// At 800x600 and 192 dpi: 5.2 inches across, a physical scale of 0.434.
	[Fact]
	public void ACanvasScaleBelowARectsMinimumFactorGrowsItAndTheTitleBarWithIt()
	{
		Play( 2 );
		Host.SetScreen( 800, 600, 192 );
		Host.RunFrame();
		float physical = 1000f / 192 / 12, size = 24 * 0.5f / physical;
		Assert.Equal( physical * 192 / 72, m_canvas.scaleFactor, 4 );
		Assert.Equal( size, m_window.m_closeButton.sizeDelta.x, 3 );
		Assert.Equal( size + 4, ((RectTransform) m_window.m_titleBar.transform).sizeDelta.y, 3 );
	}

	[Fact]
	public void AStoredRectLargerThanTheCanvasIsClampedToIt()
	{
		Store( new Rect( 300, -200, 2000, 600 ) );
		Play();
		Press( ToggleUI );
		Assert.Equal( new Rect( 0, -168, 1024, 600 ), WindowRectNow );
	}

	[Fact]
	public void AResizeByOutlineBelowTheMinimumSizeStopsAtIt()
	{
		Play();
		Press( ToggleUI );
		Host.RunFrame();
		var corner = m_corner.GetComponent<DalvorioUIResizableWindow>();
		var pointer = Pointer( new Vector2( 490, 278 ), new Vector2( 100, 700 ) );
		ExecuteEvents.Execute( corner.gameObject, pointer, ExecuteEvents.pointerDownHandler );
		ExecuteEvents.Execute( corner.gameObject, pointer, ExecuteEvents.dragHandler );
		var outline = (RectTransform) m_canvas.transform.GetChild( m_canvas.transform.childCount - 1 );
		Assert.Equal( "Outline(Clone)", outline.name );
		Assert.Equal( new Vector2( 160, 100 ), outline.sizeDelta );
		Assert.Equal( new Vector2( 500, 500 ), WindowRect.sizeDelta );
		ExecuteEvents.Execute( corner.gameObject, pointer, ExecuteEvents.pointerUpHandler );
		ExecuteEvents.Execute( corner.gameObject, pointer, ExecuteEvents.endDragHandler );
		Host.RunFrame();
		Assert.Equal( new Rect( 0, 0, 160, 100 ), Stored );
		Assert.Equal( new Vector2( 160, 100 ), WindowRect.sizeDelta );
		Assert.True( outline == null );
	}

	// Two label rows (labels of 5 and 12 characters of 7 pixels) and a height fitter over two texts, on a 1024 wide canvas.
	[Fact]
	public void LabelRowsShareTheWidestLabelAndTheHeightFitterTakesTheTallestTextAndLabelsAreTruncated()
	{
		var canvas = new GameObject( "Canvas", typeof( RectTransform ) ).AddComponent<Canvas>();
		var rows = new List<DalvorioUILabelLayoutGroup>();
		foreach ( var label in new[] { "Length (m):", "Name" } )
		{
			var row = Add<DalvorioUILabelLayoutGroup>( "Row", canvas, Vector2.up, Vector2.one, new Vector2( 0.5f, 1 ), new Vector2( 0, 30 ) );
			row.m_labelGroupParent = canvas.transform;
			row.m_padding = new RectOffset( 5, 5, 2, 2 );
			var text = Stretch<Text>( "Label", row );
			text.text = label;
			row.m_label = text.rectTransform;
			row.m_content = Stretch<RectTransform>( "Content", row );
			rows.Add( row );
		}
		var fitter = Stretch<DalvorioUIHeightFitter>( "Fitter", canvas );
		fitter.m_padding = 4;
		fitter.m_uiObjects = new List<RectTransform> { rows[0].m_label, Stretch<Text>( "Lines", fitter ).rectTransform };
		((Text) fitter.m_uiObjects[1].GetComponent<Text>()).text = "a\nb\nc";
		var toggle = Stretch<DalvorioUIToggle>( "Toggle", canvas );
		int toggled = 0;
		toggle.onToggled.AddListener( () => toggled++ );
		Host.EnterPlayMode();
		Host.RunFrame();

		foreach ( var row in rows )
		{
			Assert.Equal( 77, row.m_label.rect.width );
			Assert.Equal( new Vector2( 5 + 77 + 10, 2 ), row.m_content.offsetMin );
			Assert.Equal( new Vector2( -5, -2 ), row.m_content.offsetMax );
		}
		Assert.Equal( 3 * 14 * 1.15f + 4, LayoutUtility.GetPreferredHeight( (RectTransform) fitter.transform ), 3 );
		Click( toggle );
		Assert.Equal( 1, toggled );
		Assert.False( toggle.isOn );

		var hello = new GUIContent( "Hello world" ); // 77 pixels
		Assert.Same( hello, DalvorioUtility.TruncateLabel( hello, 80 ) );
		Assert.Equal( "Hello", DalvorioUtility.TruncateLabel( hello, 40 ).text );
		Assert.Equal( "He", DalvorioUtility.TruncateLabel( hello, 20 ).text );
		Assert.Equal( "", DalvorioUtility.TruncateLabel( hello, 5 ).text );
	}
}
