/*
 * Puts a camera controller, a character-controller mover, touch controls and clash results into a
 * simulated Unity host. Host sets keys, mouse buttons, axes, the mouse position, the screen and
 * touches, then runs frames of Dt seconds. Each test then checks transforms and lens settings
 * against values worked out from speed × Dt: the camera controller walks 10 units a second (three
 * times that with shift), touch walking goes 15 a second, and a screen of 254 dpi turns finger
 * movement into centimetres. The clash tests import the sample model and aim a distant camera at a
 * pair of elements.
 */
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures.Simple;
using TouchScript.Layers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Camera controller, character controller mover, touch controls and clash results.
public class NavigationTests
{
	/// <summary>
	/// Half a second a frame, so expected distances are speed × 0.5, e.g. a 10 unit/s walk covers 5
	/// units in one frame.
	/// </summary>
	const float Dt = 0.5f;
	Camera m_eye;
	Transform m_body;
	DalvorioTouchControls m_touch;

	public NavigationTests()
	{
		TestScene.Reset();
	}

	static void Near( Vector3 expected, Vector3 actual )
	{
		// A tolerance of 1e-3 absorbs float error from rotations; the message shows both vectors
		// when the check fails.
		Assert.True( Vector3.Distance( expected, actual ) < 1e-3f, "expected " + expected + ", got " + actual );
	}

	static void Frame( params Touch[] touches )
	{
		// Calling Frame with no touches runs a frame with every finger lifted.
		Host.SetTouches( touches );
		Host.RunFrame( Dt );
	}

	static Touch T( int id, float x, float y, TouchPhase phase = TouchPhase.Moved )
	{
		// Phase defaults to Moved, so only a touch's first and last frames need an explicit phase.
		return new Touch { fingerId = id, position = new Vector2( x, y ), phase = phase };
	}

	static DalvorioBasicCameraController CameraController( bool characterController )
	{
		var obj = new GameObject( "Camera" );
		obj.AddComponent<Camera>();
		// With a CharacterController present, the controller's movement goes through it rather
		// than straight into the transform.
		if ( characterController ) obj.AddComponent<CharacterController>();
		return obj.AddComponent<DalvorioBasicCameraController>();
	}

	[Fact]
	public void CameraControllerMovesLooksAndRunsWithTheRightButton()
	{
		var controller = CameraController( false );
		Host.EnterPlayMode();
		Host.SetMouseButton( 1, true );
		Host.SetKey( KeyCode.W, true );
		Host.RunFrame( Dt );
		// Holding the right button and W moves 10 × 0.5 = 5 along +z in one frame.
		Near( new Vector3( 0, 0, 10 * Dt ), controller.transform.position );

		Host.SetAxis( "Mouse X", 1f ); // 180 degrees a second: a quarter turn right, then forward is +x
		Host.SetKey( KeyCode.LeftShift, true );
		Host.RunFrame( Dt );
		// Shift triples the speed: 10 × 3 × 0.5 = 15 along the new forward, +x, added to the 5
		// along z from the first frame.
		Near( new Vector3( 10 * 3 * Dt, 0, 10 * Dt ), controller.transform.position );

		Host.SetMouseButton( 1, false ); // without the right button (and no controller input) nothing moves
		Host.RunFrame( Dt );
		Near( new Vector3( 10 * 3 * Dt, 0, 10 * Dt ), controller.transform.position );
	}

	[Fact]
	public void CameraControllerVirtualMouseTurnsByMouseMovement()
	{
		var controller = CameraController( false );
		controller.m_virtualMouse = true;
		Host.SetMousePosition( new Vector3( 100, 100, 0 ) );
		Host.EnterPlayMode();
		Host.RunFrame( Dt );
		Host.SetMouseButton( 1, true );
		Host.SetMousePosition( new Vector3( 112, 100, 0 ) ); // 12 px * 15 * 0.5 s = 90 degrees
		Host.SetKey( KeyCode.W, true );
		Host.RunFrame( Dt );
		// After the 90 degree turn, W moves 10 × 0.5 = 5 along +x.
		Near( new Vector3( 10 * Dt, 0, 0 ), controller.transform.position );
	}

	[Fact]
	public void CameraControllerMovesThroughTheCharacterController()
	{
		var controller = CameraController( true );
		controller.transform.rotation = Quaternion.Euler( 30, 0, 0 ); // looking down: it still walks level
		Host.EnterPlayMode();
		Host.SetMouseButton( 1, true );
		Host.SetKey( KeyCode.W, true );
		Host.RunFrame( Dt );
		Host.RunFrame( Dt );
		// Two frames give 2 × 5 = 10 along z, and the 30 degree pitch adds no vertical movement.
		Near( new Vector3( 0, 0, 2 * 10 * Dt ), controller.transform.position );
	}

	[Fact]
	public void CharacterMoverAppliesTheSpeedsOfAFrameOnceInLateUpdate()
	{
		var obj = new GameObject( "Body" );
		obj.AddComponent<CharacterController>();
		var mover = DalvorioCharacterControllerMover.GetOrAttachToCharacterController( obj );
		// A second call returns the mover already attached, so a body never gets two.
		Assert.Same( mover, DalvorioCharacterControllerMover.GetOrAttachToCharacterController( obj ) );
		Host.EnterPlayMode();
		mover.SimpleMove( new Vector3( 1, 0, 0 ) );
		// Calls made within one frame add up: (1, 0, 2) × 0.5 = (0.5, 0, 1).
		mover.SimpleMove( new Vector3( 0, 0, 2 ) );
		Host.RunFrame( Dt );
		Near( new Vector3( Dt, 0, 2 * Dt ), obj.transform.position );
		mover.SimpleMove( new Vector3( -4, 0, 0 ) ); // the next frame starts from zero
		Host.RunFrame( Dt );
		Host.RunFrame( Dt );
		// The -4 speed applies only in its own frame, giving 0.5 - 2 = -1.5 = -3 × Dt; the frame
		// after adds nothing.
		Near( new Vector3( -3 * Dt, 0, 2 * Dt ), obj.transform.position );
	}

	// The scene: a body with the eye camera, the gestures object, the walk cursor's canvas, an event system.
	void PlayTouch( bool characterController = false, bool orthographic = false, float deadZone = 0.1f, bool uiPanel = false )
	{
		Host.SetScreen( 1000, 800, 254 ); // 100 dots a centimetre: gestures start after 50 px
		new GameObject( "EventSystem" ).AddComponent<EventSystem>();
		m_body = new GameObject( "Body" ).transform;
		if ( characterController ) m_body.gameObject.AddComponent<CharacterController>();
		m_eye = new GameObject( "Eye" ).AddComponent<Camera>();
		m_eye.transform.SetParent( m_body, false );
		m_eye.orthographic = orthographic;
		m_eye.orthographicSize = 10;
		m_eye.fieldOfView = 50;
		var gestures = new GameObject( "Gestures" );
		gestures.AddComponent<SimplePanGesture>();
		gestures.AddComponent<SimpleScaleGesture>();
		gestures.AddComponent<FullscreenLayer>();
		// The walk canvas and image show where a one-finger walk began; the touch controls enable
		// the canvas only while a walk is in progress.
		var canvas = new GameObject( "Walk Canvas", typeof( RectTransform ) ).AddComponent<Canvas>();
		var walkImage = new GameObject( "Walk Image", typeof( RectTransform ) ).GetComponent<RectTransform>();
		walkImage.SetParent( canvas.transform, false );
		if ( uiPanel ) // a panel over the left half of the screen
		{
			var panel = new GameObject( "Panel", typeof( RectTransform ) ).AddComponent<Image>();
			panel.transform.SetParent( new GameObject( "UI", typeof( RectTransform ) ).AddComponent<Canvas>().transform, false );
			panel.rectTransform.anchorMin = Vector2.zero;
			panel.rectTransform.anchorMax = new Vector2( 0.5f, 1 );
			panel.rectTransform.sizeDelta = Vector2.zero;
		}
		m_touch = new GameObject( "Touch Controls" ).AddComponent<DalvorioTouchControls>();
		m_touch.m_bodyTransform = m_body;
		m_touch.m_eyeCamera = m_eye;
		m_touch.m_gestures = gestures.transform;
		m_touch.m_canvas = canvas;
		m_touch.m_walkImage = walkImage;
		m_touch.m_walkDeadZone = deadZone;
		Host.EnterPlayMode();
		// One frame is run before the first touch is sent.
		Host.RunFrame( Dt );
	}

	[Theory]
	[InlineData( 0.1f )] // 150 px of a 300 px axis: (0.5 - 0.1) / 0.9 of the walk speed
	[InlineData( 0.6f )] // inside the dead zone: no movement
	public void OneFingerWalksFromWhereTheWalkBegan( float deadZone )
	{
		PlayTouch( false, false, deadZone );
		Frame( T( 0, 600, 300, TouchPhase.Began ) );
		// 150 px is past the 50 px start threshold, so the walk starts and the body moves in this
		// same frame.
		Frame( T( 0, 600, 450 ) ); // the walk starts (> 50 px) and, in this frame, walks
		Assert.True( m_touch.m_canvas.enabled );
		Assert.Equal( new Vector2( 600, 300 ), m_touch.m_walkImage.anchoredPosition );
		// With a dead zone of 0.1: (0.5 - 0.1) / 0.9 ≈ 0.444, times 15 × 0.5 gives about 3.33
		// along z; a dead zone above the 0.5 offset gives zero.
		float axis = deadZone < 0.5f ? ( 0.5f - deadZone ) / ( 1 - deadZone ) : 0f;
		Near( new Vector3( 0, 0, 15 * Dt * axis ), m_body.position );
		Frame( T( 0, 600, 450, TouchPhase.Ended ) );
		Frame();
		// The canvas hides one empty frame after the finger ends, and the body stays where the
		// walk left it.
		Assert.False( m_touch.m_canvas.enabled );
		Frame();
		Near( new Vector3( 0, 0, 15 * Dt * axis ), m_body.position );
	}

	[Fact]
	public void TwoFingersRotateThreePanAndTouchesOverUIStartNothing()
	{
		PlayTouch( uiPanel: true );
		Frame( T( 0, 600, 300, TouchPhase.Began ), T( 1, 700, 300, TouchPhase.Began ) );
		// 60 px is 0.6 cm at 100 dots a centimetre, turning 9 degrees, i.e. 15 degrees a
		// centimetre.
		Frame( T( 0, 660, 300 ), T( 1, 760, 300 ) ); // 0.6 cm right: 9 degrees
		Assert.Equal( 9f, m_body.eulerAngles.y, 3 );
		Frame( T( 0, 660, 300, TouchPhase.Ended ), T( 1, 760, 300, TouchPhase.Ended ) );
		Frame();

		// The body is reset between gestures so each result can be checked from the origin.
		m_body.rotation = Quaternion.identity;
		Frame( T( 0, 600, 300, TouchPhase.Began ), T( 1, 700, 300, TouchPhase.Began ), T( 2, 800, 300, TouchPhase.Began ) );
		Frame( T( 0, 600, 400 ), T( 1, 700, 400 ), T( 2, 800, 400 ) ); // 1 cm up: the body goes 1 down
		Near( new Vector3( 0, -1, 0 ), m_body.position );
		Frame( T( 0, 600, 400, TouchPhase.Ended ), T( 1, 700, 400, TouchPhase.Ended ), T( 2, 800, 400, TouchPhase.Ended ) );
		Frame();

		m_body.position = Vector3.zero;
		// x = 100 is inside the panel covering x from 0 to 500, so the drag never starts a walk.
		Frame( T( 0, 100, 300, TouchPhase.Began ) ); // over the panel
		Frame( T( 0, 100, 600 ) );
		Frame( T( 0, 100, 600 ) );
		Assert.False( m_touch.m_canvas.enabled );
		Near( Vector3.zero, m_body.position );
	}

	[Theory]
	[InlineData( true, false )]  // orthographic size
	[InlineData( false, true )]  // field of view
	[InlineData( false, false )] // distance
	public void PinchZooms( bool orthographic, bool characterController )
	{
		PlayTouch( characterController, orthographic );
		Frame( T( 0, 400, 300, TouchPhase.Began ), T( 1, 600, 300, TouchPhase.Began ) );
		Frame( T( 0, 350, 300 ), T( 1, 650, 300 ) ); // distance 200 to 300: delta scale 1.5
		// With an orthographic camera a pinch changes the orthographic size (10 to 5); otherwise
		// it leaves the size at 10.
		Assert.Equal( orthographic ? 5f : 10f, m_eye.orthographicSize, 3 );
		// With a CharacterController the perspective pinch narrows the field of view (50 to 25)
		// instead of moving the body.
		Assert.Equal( characterController ? 25f : 50f, m_eye.fieldOfView, 3 );
		// Only a perspective camera with no CharacterController moves the body, by 0.5 × 15 = 7.5
		// along z.
		Near( new Vector3( 0, 0, orthographic || characterController ? 0 : 0.5f * 15 ), m_body.position );
	}

	// The sample model imported, the camera somewhere else, clash results over it.
	static DalvorioClashResults Clash( long idA, long idB, out Transform camera )
	{
		var fileProxy = TestScene.Import();
		camera = new GameObject( "Camera" ).transform;
		// Placed far from the model so that a zoom, or the lack of one, is plain in the camera's
		// position.
		camera.position = new Vector3( 50, 50, 50 );
		var clash = new GameObject( "Clash Results" ).AddComponent<DalvorioClashResults>();
		clash.m_fileProxy = fileProxy;
		clash.m_cameraTransform = camera;
		// A single entry, so it is the current clash that ZoomToCurrentClash uses.
		clash.m_entries.Add( new DalvorioClashResults.DalvorioClashResultsEntry
		{
			m_elementIdA = idA, m_elementIdB = idB, m_elementLabelA = "North wall", m_elementLabelB = "South wall"
		} );
		return clash;
	}

	[Fact]
	public void ZoomToCurrentClashLooksAtTheMidpointOfItsElements()
	{
		var clash = Clash( 5001, 5002, out Transform camera );
		var walls = clash.m_fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true )
			.Where( e => e.m_provenance.m_elementId == 5001 || e.m_provenance.m_elementId == 5002 ).ToList();
		Assert.Equal( 2, walls.Count );
		var midpoint = Vector3.Lerp( walls[0].transform.position, walls[1].transform.position, 0.5f );
		clash.ZoomToCurrentClash();
		// The camera ends 1 unit along +z from the midpoint of the two walls and looks back along
		// -z at it.
		Near( midpoint + new Vector3( 0, 0, 1 ), camera.position );
		Near( new Vector3( 0, 0, -1 ), camera.forward );
	}

	[Theory]
	[InlineData( -1, 5002, "invalid values" )]
	[InlineData( 9001, 9002, "could not locate" )]
	public void ZoomToCurrentClashLogsErrors( long idA, long idB, string error )
	{
		var clash = Clash( idA, idB, out Transform camera );
		var errors = new List<string>();
		Application.LogCallback onLog = ( message, stack, type ) => { if ( type == LogType.Error ) errors.Add( message ); };
		Application.logMessageReceived += onLog;
		clash.ZoomToCurrentClash();
		Application.logMessageReceived -= onLog;
		Assert.Contains( errors, e => e.Contains( error ) );
		Near( new Vector3( 50, 50, 50 ), camera.position );
	}
}
