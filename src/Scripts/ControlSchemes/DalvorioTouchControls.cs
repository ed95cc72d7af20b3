/*
 * Turns TouchScript touches and gestures into movement of a camera rig: pinch zooms, and a pan
 * acts as a walk joystick, a rotation or a drag depending on how many fingers it started with.
 * TouchesBegan, TouchesEnded and TouchesCancelled keep a map from touch id to the screen point
 * where that touch landed. ShouldBegin and OnWalkStarted read this map, so the touch callbacks
 * registered in OnEnable must be running for any gesture to begin. Pan events only store the
 * joystick deflection in m_walkAxis. Update turns that deflection into motion every frame, through
 * the character mover when one is in use or by moving the transform directly, and it also keeps
 * the gesture layer placed just ahead of the camera.
 */
using System.Collections.Generic;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;
using TouchScript.Layers;
using UnityEngine;
using UnityEngine.EventSystems;
using Dalvorio;

public class DalvorioTouchControls : MonoBehaviour, IGestureDelegate {

  // Control objects
  public Transform m_bodyTransform;
  public Camera m_eyeCamera;
  public Transform m_gestures;
  public Canvas m_canvas;
  /// <summary>
  /// Shared results buffer handed to DalvorioUtility.IsScreenPointOverUI on every UI hit test in
  /// ShouldBegin.
  /// </summary>
  private List<RaycastResult> m_raycastResults = new System.Collections.Generic.List<RaycastResult>();

  // Special cases
  [TooltipAttribute("By default, if \"Body Transform\" has an attached CharacterController, touch movement will use " +
                    "CharacterController methods. If \"Ignore Character Controller\" is set, touch movement will ignore " +
                    "CharacterControllers.")]
  [Header("Character Controller")]
  public bool m_ignoreCharacterController = false;

  // Zoom parameters
  [Header("Zoom")]
  public bool m_allowZoom = true;
  public float m_distanceZoomSpeed = 15f;
  public float m_orthoZoomSpeed = 1f;
  [Tooltip("Minimum size of the orthographic view. Smaller values give a larger maximum zoom.")]
  public float m_minOrthoSize = 0.1f;
  public float m_perspectiveZoomSpeed = 1f;
  [Tooltip("Minimum Field of View for a perspective camera. Smaller values give a larger maximum zoom.")]
  public float m_minPerspectiveFOV = 0.1f;
  [Tooltip("Maximum Field of View for a perspective camera. Larger values cause stretching/distortion.")]
  public float m_maxPerspectiveFOV = 60f;

  // Walk parameters
  [Header("Walk")]
  public bool m_allowWalk = true;
  [Tooltip("How large, in centimeters, each direction on the virtual \"walk\" controller's axes should be")]
  public float m_walkAxisCentimeters = 3f;
  [Tooltip("This can be set to null to hide the walk cursor")]
  public RectTransform m_walkImage;
  [Tooltip("Percentage of the walk control that causes no movement")]
  public float m_walkDeadZone = 0.1f;
  public float m_walkSpeed = 15f;
  [Tooltip("Size of the walk cursor in centimeters")]
  public float m_walkImageCentimeters = 1.2f;
  /// <summary>
  /// Length of one joystick half-axis in screen pixels, fixed in Start; e.g. 40 dots/cm * 3 cm =
  /// 120 px, so a finger 60 px right of the centre gives x = 0.5.
  /// </summary>
  private float m_walkAxisPixels;
  /// <summary>
  /// Joystick centre: the touch's recorded landing point when one is known, otherwise the gesture
  /// position at pan start.
  /// </summary>
  private Vector2 m_walkStartPos;
  /// <summary>
  /// Joystick deflection with each component in [-1, 1]; pan events write it and Update reads it
  /// every frame.
  /// </summary>
  private Vector2 m_walkAxis;
  /// <summary>
  /// Set from a one-finger pan start until its completion; Update walks only while this is true.
  /// </summary>
  private bool m_walking;

  // Orbit parameters
  [Header("Rotate")]
  public bool m_allowRotate = true;
  public float m_rotationSpeed = 15f;
  /// <summary>
  /// Finger count captured only at pan start, so adding or lifting fingers mid-pan does not change
  /// the mode until a new pan begins.
  /// </summary>
  private int m_numPanTouches = 0;
  /// <summary>
  /// Landing position per touch id; PruneStartPositions also clears it whenever no touches remain.
  /// </summary>
  private Dictionary<int, Vector2> m_touchStartPositions = new Dictionary<int, Vector2>();

  // Drag parameters
  [Header("Pan")]
  public bool m_allowPan = true;
  public float m_panSpeed = 1f;

  // Internal book-keeping
  private Transform m_cameraTransform;
  /// <summary>
  /// Stays unused when null or when m_ignoreCharacterController is set; movement then edits the
  /// transform directly.
  /// </summary>
  private DalvorioCharacterControllerMover m_characterMover;

  /// <summary>
  /// The walk cursor canvas starts hidden and is shown only while a one-finger walk is active.
  /// </summary>
  void Start() {
    // Initialize parameters
    m_canvas.enabled = false;
    m_cameraTransform = m_eyeCamera.transform;
    m_characterMover = DalvorioCharacterControllerMover.GetOrAttachToCharacterController(m_bodyTransform.gameObject);
    // Physical sizes are converted to pixels, so the joystick range and cursor keep the same size
    // in centimetres on any screen density.
    m_walkAxisPixels = TouchManager.Instance.DotsPerCentimeter * m_walkAxisCentimeters;
    if (null != m_walkImage) {
      float cursorSizeInPixels = TouchManager.Instance.DotsPerCentimeter * m_walkImageCentimeters;
      m_walkImage.sizeDelta = new Vector2(cursorSizeInPixels, cursorSizeInPixels);
    }
  }

  void OnEnable() {
    SetLayerCamera();
    RegisterTouchCallbacks();
    RegisterGestures();
  }

  void OnDisable() {
    UnregisterTouchCallbacks();
    UnregisterGestures();
  }

  void Update() {
    UpdateLayerPosition();
    PruneStartPositions();

    // Evaluated once per frame, so walking and idling in this frame both use the same movement
    // path.
    bool useCharacterController = ShouldUseCharacterController();

    // Apply walking, if enabled
    if (m_walking) {
      // The dead zone is removed and the rest is rescaled; e.g. dead zone 0.1 and axis 0.55 give
      // (0.55 - 0.1) / 0.9 = 0.5, and full deflection still gives 1.
      float xAxis = AdjustAxisForDeadZone(m_walkAxis.x, m_walkDeadZone);
      float yAxis = AdjustAxisForDeadZone(m_walkAxis.y, m_walkDeadZone);
      if (useCharacterController) {
        // Right and forward are flattened to the horizontal plane, so a pitched body still walks
        // level; the speed passed to the mover is not multiplied by frame time.
        Vector3 movement = GetNormalizedVectorWithoutY(m_bodyTransform.right) * xAxis;
        movement += GetNormalizedVectorWithoutY(m_bodyTransform.forward) * yAxis;
        m_characterMover.SimpleMove(movement * m_walkSpeed);
      }
      else {
        // Here motion is scaled by frame time and uses the unflattened axes, so walking forward
        // while pitched also moves the body up or down.
        float movementMagnitude = m_walkSpeed * Time.deltaTime;
        m_bodyTransform.position += m_bodyTransform.right * AdjustAxisForDeadZone(m_walkAxis.x, m_walkDeadZone) * movementMagnitude;
        m_bodyTransform.position += m_bodyTransform.forward * AdjustAxisForDeadZone(m_walkAxis.y, m_walkDeadZone) * movementMagnitude;
      }
    }
    // Otherwise, "stop" making simple movements
    else if(useCharacterController) {
      // With a character controller in use, a zero move is still sent on every frame in which no
      // walk is active.
      m_characterMover.SimpleMove(Vector3.zero);
    }
  }

  // Helper methods

  private Vector3 GetNormalizedVectorWithoutY(Vector3 vector) {
    // Removing y before normalizing keeps the horizontal direction at unit length; a purely
    // vertical input gives the zero vector.
    vector.y = 0f;
    return vector.normalized;
  }

  /// <summary>
  /// Maps the magnitude range (deadZone, 1] onto (0, 1] and keeps the sign; e.g. dead zone 0.1 and
  /// axis -1 give (-1 + 0.1) / 0.9 = -1, and anything within ±deadZone gives 0.
  /// </summary>
  private float AdjustAxisForDeadZone(float axisValue, float deadZone) {
    if (axisValue > deadZone) {
      return (axisValue - deadZone) / (1f - deadZone);
    }
    else if (axisValue < -deadZone) {
      return (axisValue + deadZone) / (1f - deadZone);
    }
    return 0f;
  }

  private bool ShouldUseCharacterController() {
    return null != m_characterMover && !m_ignoreCharacterController;
  }

  private void SetLayerCamera() {
    // If the gestures object has no FullscreenLayer, the layer camera is left as it is.
    FullscreenLayer touchLayerComponent = m_gestures.GetComponent<FullscreenLayer>();
    if (null == touchLayerComponent) {
      return;
    }

    // Hacky way to force touch layer to update camera
    touchLayerComponent.Type = FullscreenLayer.LayerType.Global;
    touchLayerComponent.Camera = m_eyeCamera;
    touchLayerComponent.Type = FullscreenLayer.LayerType.Camera;
  }

  /// <summary>
  /// Runs every frame so the gesture object follows the camera, one world unit further along z.
  /// </summary>
  private void UpdateLayerPosition() {
    Vector3 newPos = m_cameraTransform.position;
    ++newPos.z;
    m_gestures.position = newPos;
  }

  private void RegisterTouchCallbacks() {
    TouchScript.ITouchManager touchManager = TouchManager.Instance;
    if (null == touchManager) {
      return;
    }

    touchManager.TouchesBegan += OnTouchesBegan;
    touchManager.TouchesCancelled += OnTouchesCancelled;
    touchManager.TouchesEnded += OnTouchesEnded;
  }

  private void UnregisterTouchCallbacks() {
    TouchScript.ITouchManager touchManager = TouchManager.Instance;
    if (null == touchManager) {
      return;
    }

    touchManager.TouchesBegan -= OnTouchesBegan;
    touchManager.TouchesCancelled -= OnTouchesCancelled;
    touchManager.TouchesEnded -= OnTouchesEnded;
  }

  private void AddStartingTouch(TouchScript.ITouch touch) {
    // The indexer overwrites, so a reused touch id replaces the stale landing point.
    m_touchStartPositions[touch.Id] = touch.Position;
  }

  private void RemoveStartingTouch(TouchScript.ITouch touch) {
    try {
      m_touchStartPositions.Remove(touch.Id);
    }
    catch (KeyNotFoundException) {
      // Couldn't find it, fail silently
    }
  }

  // Touch event handlers

  private void OnTouchesBegan(object sender, TouchScript.TouchEventArgs e) {
    for(int i = 0, n = e.Touches.Count; i < n; ++i) {
      AddStartingTouch(e.Touches[i]);
    }
  }

  private void OnTouchesCancelled(object sender, TouchScript.TouchEventArgs e) {
    for (int i = 0, n = e.Touches.Count; i < n; ++i) {
      RemoveStartingTouch(e.Touches[i]);
    }
  }

  private void OnTouchesEnded(object sender, TouchScript.TouchEventArgs e) {
    for (int i = 0, n = e.Touches.Count; i < n; ++i) {
      RemoveStartingTouch(e.Touches[i]);
    }
  }

  private void RegisterGestures() {
    // Zoom gesture
    SimpleScaleGesture scaleGesture = m_gestures.GetComponent<SimpleScaleGesture>();
    if (null != scaleGesture) {
      // Setting this object as the gesture's Delegate routes ShouldBegin and the other filter
      // calls here; a missing gesture component is simply skipped.
      scaleGesture.Delegate = this;
      scaleGesture.Scaled += OnScaleHandler;
    }

    // Pan gesture
    SimplePanGesture panGesture = m_gestures.GetComponent<SimplePanGesture>();
    if (null != panGesture) {
      panGesture.Delegate = this;
      panGesture.Panned += OnPanHandler;
      panGesture.PanStarted += OnPanStartedHandler;
      panGesture.PanCompleted += OnPanCompletedHandler;
    }
  }

  private void UnregisterGestures() {
    // Zoom gesture
    SimpleScaleGesture scaleGesture = m_gestures.GetComponent<SimpleScaleGesture>();
    if (null != scaleGesture) {
      scaleGesture.Delegate = null;
      scaleGesture.Scaled -= OnScaleHandler;
    }

    // Pan gesture
    SimplePanGesture panGesture = m_gestures.GetComponent<SimplePanGesture>();
    if (null != panGesture) {
      panGesture.Delegate = null;
      panGesture.Panned -= OnPanHandler;
      panGesture.PanStarted -= OnPanStartedHandler;
      panGesture.PanCompleted -= OnPanCompletedHandler;
    }
  }

  private void OnScaleHandler(object sender, System.EventArgs eventArgs) {
    if (!m_allowZoom) {
      return;
    }

    SimpleScaleGesture gesture = sender as SimpleScaleGesture;
    // An update factor of about 1 is ignored, so tiny changes do not touch the camera.
    if (System.Math.Abs(gesture.LocalDeltaScale - 1f) < 0.00001f) {
      return;
    }

    // The per-update scale factor becomes a signed delta; e.g. fingers spreading by 5% give 1.05 →
    // 0.05, and pinching in gives a negative value.
    float zoomDelta = gesture.LocalDeltaScale - 1;

    // An orthographic camera changes its size; a perspective camera changes field of view when a
    // character controller is in use, and otherwise the body moves forward or back.
    if (m_eyeCamera.orthographic) {
      OrthoZoom(zoomDelta, m_minOrthoSize);
    }
    else if (ShouldUseCharacterController()) {
      PerspectiveZoom(zoomDelta, m_minPerspectiveFOV, m_maxPerspectiveFOV);
    }
    else {
      DistanceZoom(zoomDelta);
    }
  }

  /// <summary>
  /// The mode for the whole pan is fixed here from the number of touching fingers: 1 walks, 2
  /// rotates, 3 drags.
  /// </summary>
  private void OnPanStartedHandler(object sender, System.EventArgs eventArgs) {
    SimplePanGesture gesture = sender as SimplePanGesture;
    m_numPanTouches = gesture.ActiveTouches.Count;

    if (m_allowWalk && m_numPanTouches == 1) {
      OnWalkStarted(gesture);
    }
  }

  private void OnPanHandler(object sender, System.EventArgs eventArgs) {
    SimplePanGesture gesture = sender as SimplePanGesture;

    if (m_allowWalk && m_numPanTouches == 1) {
      OnWalkContinued(gesture);
    }
    else if (m_allowRotate && m_numPanTouches == 2) {
      OnRotateContinued(gesture);
    }
    else if (m_allowPan && m_numPanTouches == 3 && !ShouldUseCharacterController()) {
      // Three-finger drag is applied only when the character controller is not in use.
      OnDragContinued(gesture);
    }
  }

  private void OnPanCompletedHandler(object sender, System.EventArgs eventArgs) {
    SimplePanGesture gesture = sender as SimplePanGesture;

    if (m_allowWalk && m_numPanTouches == 1) {
      OnWalkCompleted(gesture);
    }
  }

  private void OnWalkStarted(SimplePanGesture gesture) {
    try {
      // The joystick centres on where the finger first landed rather than where the pan was
      // recognized, so the drag distance before recognition already counts as deflection.
      m_walkStartPos = m_touchStartPositions[gesture.ActiveTouches[0].Id];
    }
    catch(KeyNotFoundException) {
      m_walkStartPos = gesture.ScreenPosition;
    }

    m_walkAxis = Vector2.zero;
    m_walking = true;
    if(null != m_walkImage) {
      // Places the cursor image at the joystick centre before the canvas is shown.
      m_walkImage.anchoredPosition = m_walkStartPos;
      m_canvas.enabled = true;
    }
  }

  private void OnWalkContinued(SimplePanGesture gesture) {
    // Example: with 120 px axes, a finger at (+180, -30) from the centre clamps to (120, -30) and
    // normalizes to (1, -0.25).
    m_walkAxis = gesture.ScreenPosition - m_walkStartPos;

    // Represent as percentages ranging [-1, 1] along their axes
    m_walkAxis.x = Mathf.Clamp(m_walkAxis.x, -m_walkAxisPixels, m_walkAxisPixels) / m_walkAxisPixels;
    m_walkAxis.y = Mathf.Clamp(m_walkAxis.y, -m_walkAxisPixels, m_walkAxisPixels) / m_walkAxisPixels;
  }

  private void OnWalkCompleted(SimplePanGesture gesture) {
    m_walking = false;
    m_walkAxis = Vector2.zero;
    if (null != m_walkImage) {
      // The canvas is hidden only when a cursor image exists, which matches OnWalkStarted showing
      // it only in that case.
      m_canvas.enabled = false;
    }
  }

  private void OnDragContinued(SimplePanGesture gesture) {
    // The screen delta is converted to centimetres and scaled by pan speed; subtracting it moves
    // the body opposite to the finger.
    Vector2 deltaPos = (gesture.ScreenPosition - gesture.PreviousScreenPosition) / TouchManager.Instance.DotsPerCentimeter * m_panSpeed;
    m_bodyTransform.position -= m_bodyTransform.right * deltaPos.x;
    m_bodyTransform.position -= m_bodyTransform.up * deltaPos.y;
  }

  private void OnRotateContinued(SimplePanGesture gesture) {
    // Rotation is rebuilt from yaw and pitch alone, which drops any roll; pitch is negated because
    // it is applied about Vector3.left.
    float newYRotation = m_bodyTransform.localRotation.eulerAngles.y;
    float newXRotation = -m_bodyTransform.localRotation.eulerAngles.x;

    // Example: a 2 cm move to the right at rotation speed 15 adds 30 degrees of yaw.
    Vector2 deltaPos = (gesture.ScreenPosition - gesture.PreviousScreenPosition) / TouchManager.Instance.DotsPerCentimeter;
    newYRotation += deltaPos.x * m_rotationSpeed;
    newXRotation += deltaPos.y * m_rotationSpeed;

    m_bodyTransform.localRotation = Quaternion.AngleAxis(newYRotation, Vector3.up);
    // Yaw is set first and pitch is applied after it, clamped to [-90, 90] so the view cannot tip
    // past straight up or down.
    m_bodyTransform.localRotation *= Quaternion.AngleAxis(ClampRotation(newXRotation, -90, 90), Vector3.left);
  }

  /// <summary>
  /// Whole turns are removed before clamping; e.g. -350 becomes 10, and 200 becomes -160 before
  /// being clamped to -90 for a [-90, 90] range.
  /// </summary>
  private float ClampRotation(float angle, float min, float max) {
    // Bring in to [-180, 180] range
    while(angle > 180) {
      angle -= 360;
    }
    while(angle < -180) {
      angle += 360;
    }

    return Mathf.Clamp(angle, min, max);
  }

  private void PruneStartPositions() {
    // In case the gesture end messages are dropped, remove all start positions when there are no active touches
    if (TouchManager.Instance.NumberOfTouches == 0 && m_touchStartPositions.Count > 0) {
      m_touchStartPositions.Clear();
    }
  }

  // IGestureDelegate methods

  public bool ShouldReceiveTouch(Gesture gesture, ITouch touch) {
    // Every touch is accepted here; the filtering happens in ShouldBegin.
    return true;
  }

  /// <summary>
  /// A gesture is refused if any of its active touches is over UI now, landed over UI, or has no
  /// recorded landing point.
  /// </summary>
  public bool ShouldBegin(Gesture gesture) {
    // Ignore any touches that are over a UI object
    for (int i = 0, n = gesture.ActiveTouches.Count; i < n; ++i) {
      TouchScript.ITouch touch = gesture.ActiveTouches[i];

      if (DalvorioUtility.IsScreenPointOverUI(touch.Position.x, touch.Position.y, m_raycastResults)) {
        return false;
      }

      Vector2 startPos;
      try {
        startPos = m_touchStartPositions[touch.Id];
        if (DalvorioUtility.IsScreenPointOverUI(startPos.x, startPos.y, m_raycastResults)) {
          return false;
        }
      }
      catch(KeyNotFoundException) {
        // If we couldn't find the touch, fail to be safe
        return false;
      }
    }
    return true;
  }

  public bool ShouldRecognizeSimultaneously(Gesture current, Gesture other) {
    // Both gestures must list each other as friendly, so pinch and pan run at the same time only
    // when each is set up for the other.
    return current.IsFriendly(other) && other.IsFriendly(current);
  }

  // Zoom helpers

  // Move forward or backward
  private void DistanceZoom(float zoomDelta) {
    // A positive delta from spreading fingers moves the body along its full forward vector,
    // including any vertical part.
    m_bodyTransform.position += m_bodyTransform.forward * zoomDelta * m_distanceZoomSpeed;
  }

  // Shrink or enlarge orthographic size
  private void OrthoZoom(float zoomDelta, float minOrthoSize) {
    // Proportional change: size 5, delta 0.05 and speed 1 give 4.75, with a lower bound at
    // m_minOrthoSize.
    m_eyeCamera.orthographicSize -= m_eyeCamera.orthographicSize * zoomDelta * m_orthoZoomSpeed;
    m_eyeCamera.orthographicSize = Mathf.Max(m_eyeCamera.orthographicSize, m_minOrthoSize);
  }

  // Increase or decrease view field of view
  private void PerspectiveZoom(float zoomDelta, float minFieldOfView, float maxFieldOfView) {
    // Example: FOV 60 with delta -0.1 and speed 1 becomes 66, and is then clamped back to the
    // maximum of 60.
    m_eyeCamera.fieldOfView -= m_eyeCamera.fieldOfView * zoomDelta * m_perspectiveZoomSpeed;
    m_eyeCamera.fieldOfView = Mathf.Clamp(m_eyeCamera.fieldOfView, m_minPerspectiveFOV, m_maxPerspectiveFOV);
  }
}
