using UnityEngine;

/// <summary>
/// DalvorioBasicCameraController is a usability-focused component that controls how the MCE editor
/// camera behaves.
///
/// There are several reasons for implementing a new camera controller:
///
///  * Users expect a standard set of keyboard, mouse, and controller inputs.
///  * Users should be able to shift focus from the keyboard to the mouse without being required
///    to press any additional buttons. Mouse input alone allows for basic camera rotation.
///  * Keyboard and controller is not mapped to any mouse or keyboard button, so these buttons may
///    be used in modifier-mode by applications that wish to override the controller's behavior.
/// </summary>
public class DalvorioBasicCameraController : MonoBehaviour
{
    /// <summary>
    /// These names have to match Input Manager entries exactly; Input.GetAxis throws for an unknown
    /// axis name.
    /// </summary>
    private const string INPUT_AXIS_FORWARD_MOVEMENT	= "[M] Navigation - Forward Movement";
    private const string INPUT_AXIS_SIDEWAYS_MOVEMENT	= "[M] Navigation - Sideways Movement";
    private const string INPUT_AXIS_HORIZONTAL_ROTATION	= "[M] Navigation - Horizontal Rotation";
    private const string INPUT_AXIS_VERTICAL_ROTATION	= "[M] Navigation - Vertical Rotation";
    
    private const string INPUT_BUTTON_ASCEND			= "[M] Navigation - Ascend";
    private const string INPUT_BUTTON_DESCEND			= "[M] Navigation - Descend";
    
    #region Public Fields
	// -------------------------------------------------------------------------
	//	Rotation
	// -------------------------------------------------------------------------
	
    public bool m_virtualMouse;
    /// <summary>
    /// The virtual sensitivity scales raw pixel deltas, and the hardware sensitivity scales Unity's
    /// "Mouse X"/"Mouse Y" axis values.
    /// </summary>
    public float m_virtualMouseSensitivity = 15.0f;
    public float m_hardwareMouseSensitivity = 180.0f;
    
	public float m_climbSpeed		= 8.0f;
	public float m_normalMoveSpeed	= 10.0f;
	public float m_slowMoveFactor	= 0.25f;
	public float m_fastMoveFactor	= 3.0f;

    [Header("Controller Settings")]
    [Tooltip("Allows the use of Xbox/PS3/gamepad controllers")]
    public bool m_allowControllerInput;
	public float m_controllerSensitivity = 80.0f;
	public float m_controllerMoveSpeed	= 5.0f;
	public float m_controllerClimbSpeed	= 2.0f;
    
    [Header("Character Controller")]
    [Tooltip("By default, if there is an attached CharacterController, movement will use CharacterController " + 
        "methods. If \"Ignore Character Controller\" is set, movement will ignore CharacterControllers.")]
    public bool m_ignoreCharacterController;
    #endregion

    #region Private Fields

	private float m_rotationX = 0.0f;
	private float m_rotationY = 0.0f;
    private DalvorioCharacterControllerMover m_characterMover;
    private Vector2 m_lastMousePosition;
    #endregion
    
	#region MonoBehaviour Functions
	void Start ()
	{
        m_characterMover = DalvorioCharacterControllerMover.GetOrAttachToCharacterController(gameObject);
        // Seeding the last position here gives a zero delta on the first frame instead of a jump.
        m_lastMousePosition = Input.mousePosition;
		m_rotationX = transform.localRotation.eulerAngles.y;
		// Pitch is the negated euler x, because Update rebuilds pitch as a rotation about
		// Vector3.left.
		m_rotationY = -transform.localRotation.eulerAngles.x;
	}

    /// <summary>
    /// Ended and cancelled touches are still reported in the frame they finish, so they are left
    /// out of the count.
    /// </summary>
    int GetActiveTouchCount()
    {
        int count = 0;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if ((touch.phase != TouchPhase.Ended) && (touch.phase != TouchPhase.Canceled))
            {
                count++;
            }
        }
        return count;
    }


    /// <summary>
    /// Flattening before normalising keeps ground speed independent of pitch. A straight up or down
    /// vector flattens to zero and stays zero.
    /// </summary>
    Vector3 GetNormalizedVectorWithoutY(Vector3 vector)
    {
        vector.y = 0;
        return vector.normalized;
    }
    /// <summary>
    /// This function responds to user input to navigate the camera. Inputs for 
    /// both keyboard + mouse and controller are supported.
    /// </summary>
	void Update ()
    {
        // Mouse navigation needs the right button held with no active touches, because a touch can
        // also report as a mouse button.
        bool isMouseNavigating = Input.GetMouseButton(1) && (GetActiveTouchCount() == 0);
        bool utilizeCharacterController = (null != m_characterMover) && !m_ignoreCharacterController;
        
		// The angles are re-read each frame, so rotation set elsewhere is kept. eulerAngles.x lies
		// in 0..360, so pitch starts out in -360..0.
		m_rotationX = transform.localRotation.eulerAngles.y;
		m_rotationY = -transform.localRotation.eulerAngles.x;
		
		// Mouse controls mode, if enabled:
	    if(m_virtualMouse)
	    {
        	Vector2 mousePosition = Input.mousePosition;
			float delta_x = mousePosition.x - m_lastMousePosition.x;
			float delta_y = mousePosition.y - m_lastMousePosition.y;
			m_lastMousePosition = mousePosition;
			
			if (isMouseNavigating)
			{
				m_rotationX += delta_x * m_virtualMouseSensitivity * Time.deltaTime;
				m_rotationY += delta_y * m_virtualMouseSensitivity * Time.deltaTime;
				// Wrapping to -180..180 before the clamp matters: looking 30° up reads as -330 and
				// wraps to 30, where a direct clamp would snap it to -90.
				while (m_rotationY > 180.0f)
					m_rotationY -= 360.0f;
				while (m_rotationY < -180.0f)
					m_rotationY += 360.0f;
				// The clamp keeps the pitch between straight up and straight down, so the view
				// never flips over.
				m_rotationY = Mathf.Clamp (m_rotationY, -90.0f, 90.0f);	        
			}
		}
		else
		{
			// Gets mouse movement, supports not grabbing.
			if (isMouseNavigating)
			{
				m_rotationX += Input.GetAxis("Mouse X") * m_hardwareMouseSensitivity * Time.deltaTime;
				m_rotationY += Input.GetAxis("Mouse Y") * m_hardwareMouseSensitivity * Time.deltaTime;
			}
		}

		// Gets controller movement, only if mouse+keys haven't been used to move the camera.
		if (!isMouseNavigating && m_allowControllerInput)
		{
            // Delta maps to -1..1      
            m_rotationX += Input.GetAxis(INPUT_AXIS_HORIZONTAL_ROTATION) * m_controllerSensitivity * Time.deltaTime;
            // Controller look applies only while the right mouse button is not navigating.
            m_rotationY += Input.GetAxis(INPUT_AXIS_VERTICAL_ROTATION) * m_controllerSensitivity * Time.deltaTime;
        }

        // Yaw about world up comes first, then pitch about the local left axis; doing them in this
        // order keeps roll out.
        transform.localRotation  = Quaternion.AngleAxis(m_rotationX, Vector3.up);
        transform.localRotation *= Quaternion.AngleAxis(m_rotationY, Vector3.left);
        
		float forwardDelta = 0.0f;
		
		// determines the forward delta from the inputs
		float lateralDelta = 0.0f;
		
		bool isControllerMoving = false;
		
		// Key-based Delta, use wasd for forward, backward, strafe left/right
        if (isMouseNavigating)
		{
	        // W wins when W and S are both held, and D wins over A.
	        if(Input.GetKey(KeyCode.W))
				forwardDelta = 1.0f;
			else if(Input.GetKey(KeyCode.S))
				forwardDelta = -1.0f;
			
			if(Input.GetKey(KeyCode.D))
				lateralDelta = 1.0f;
			else if(Input.GetKey(KeyCode.A))
				lateralDelta = -1.0f;
		}
		else if (m_allowControllerInput)
		{
			// Controller axes give analogue values in -1..1, so movement is proportional.
			isControllerMoving = true;
			forwardDelta = Input.GetAxis (INPUT_AXIS_FORWARD_MOVEMENT);
			lateralDelta = Input.GetAxis (INPUT_AXIS_SIDEWAYS_MOVEMENT);
		}
		
		// Shift wins over Ctrl when both are held.
		bool isShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		bool isCtrlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		
		float factor = 1.0f;
		
		// Key-based modifiers
		if (isShiftDown)
		{
			factor = m_fastMoveFactor;
		}
		else if (isCtrlDown)
		{
			factor = m_slowMoveFactor;
		}
		
        if (utilizeCharacterController)
        {
            // The directions are flattened so the character moves along the ground plane whatever
            // the pitch.
            Vector3 totalMovementDirection = GetNormalizedVectorWithoutY(transform.right) * lateralDelta;
            totalMovementDirection += GetNormalizedVectorWithoutY(transform.forward) * forwardDelta;
            // On this path the Shift/Ctrl factor is not applied, no Time.deltaTime is used, and
            // there is no climbing.
            m_characterMover.SimpleMove(totalMovementDirection * (isControllerMoving ? m_controllerMoveSpeed : m_normalMoveSpeed));
        }
        else
        {
            // Updates the view
            transform.position += transform.forward * (isControllerMoving ? m_controllerMoveSpeed : m_normalMoveSpeed) * factor * forwardDelta * Time.deltaTime;
            // Movement is scaled by Time.deltaTime to keep speed frame-rate independent. Forward
            // is the full camera forward, so pitch also moves the camera vertically.
            transform.position += transform.right * (isControllerMoving ? m_controllerMoveSpeed : m_normalMoveSpeed) * factor * lateralDelta * Time.deltaTime;

		    // Height delta, control specific
		    if (isMouseNavigating)
		    {
		        // Q lowers and E raises; holding both cancels out. Movement follows the camera's
		        // up vector, which tilts with pitch.
		        if(Input.GetKey(KeyCode.Q))
			        transform.position -= transform.up * m_climbSpeed * factor * Time.deltaTime;
		        if(Input.GetKey(KeyCode.E))
			        transform.position += transform.up * m_climbSpeed * factor * Time.deltaTime;
		    }
		    else if (m_allowControllerInput)
		    {
		        // The controller climb uses its own speed but still takes the Shift/Ctrl factor.
		        if (Input.GetButton (INPUT_BUTTON_DESCEND))
			        transform.position -= transform.up * m_controllerClimbSpeed * factor * Time.deltaTime;
		        if (Input.GetButton (INPUT_BUTTON_ASCEND))
			        transform.position += transform.up * m_controllerClimbSpeed * factor * Time.deltaTime;
		    }
		}
	}
	#endregion
}
