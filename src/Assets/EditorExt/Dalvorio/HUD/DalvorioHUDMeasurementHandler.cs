/*
 * Lets the user measure between surfaces hit by the HUD manager's control ray, using one measure
 * button on the keyboard or a motion controller. A short press, released before 0.5 s, starts an
 * anchored measurement: the start is fixed at the hit point, OnRaycastResult drags the end along
 * the ray each frame, and the next release fixes it. Holding past 0.5 s starts a normal
 * measurement instead, whose line runs from the hit point along the surface normal to the next
 * surface. m_mode, m_measurementLine and the button timing fields are shared by the input
 * handlers, the raycast callback and OnDisable. Finished lines stay under a container object.
 */
using UnityEngine;

public class DalvorioHUDMeasurementHandler : DalvorioHUDManager.RaycastHandler
{
    public enum MeasuringMode
    {
        None,
        Anchored,
        Normal
    }

    /// <summary>
    /// Virtual button name passed to Unity's Input button queries; it has to match a button defined
    /// in the project's input settings.
    /// </summary>
    private const string INPUT_BUTTON_MEASURE = "[M] HUD - Measure";

    /// <summary>
    /// The handler's state: None between measurements, otherwise the kind of line being placed; it
    /// is reset to None whenever a measurement ends or the component is disabled.
    /// </summary>
    [HideInInspector]
    public MeasuringMode m_mode;

    /// <summary>
    /// Only m_validMaterial is applied to lines here; m_labelPrefab is instantiated once per line
    /// to show its length.
    /// </summary>
    public Material m_validMaterial;
    public Material m_invalidMaterial;
    public Transform m_labelPrefab;

    /// <summary>
    /// Line currently being placed; set by the Begin methods and cleared to null by the End methods
    /// and OnDisable.
    /// </summary>
    private DalvorioHUDMeasurementLine m_measurementLine;
    /// <summary>
    /// Parent for every measurement line, created on first use.
    /// </summary>
    private Transform m_containerObject;

    /// <summary>
    /// Start point and normal captured when an anchored measurement begins.
    /// </summary>
    private Vector3 m_anchorPoint;
    private Vector3 m_anchorNormal;

    /// <summary>
    /// Lines are drawn at twice this value, so 0.02 gives a 0.04 wide line at both ends.
    /// </summary>
    public float m_lineHalfWidth = 0.02f;

    //button handler
    private float m_measureButtonDuration;
    /// <summary>
    /// Set when a long hold starts normal mode, so the release ending that same hold is swallowed
    /// instead of ending the measurement at once.
    /// </summary>
    private bool m_measureButtonSkipNextUp;

    /// <summary>
    /// The manager calls this every frame for every tool whether or not it is enabled, so the
    /// enabled check is what stops a disabled tool reacting to the button.
    /// </summary>
    public override void OnHandleKeyInput()
    {
        if (!enabled)
        {
            return;
        }

        // While anchored, any release of the button ends the measurement.
        if (m_mode == MeasuringMode.Anchored)
        {
            if (Input.GetButtonUp( INPUT_BUTTON_MEASURE ))
            {
                AnchoredMeasurement();
            }
        }
        else if (m_mode == MeasuringMode.Normal)
        {
            //we need to disable these first frame bugs
            if (Input.GetButtonUp( INPUT_BUTTON_MEASURE ))
            {
                // First release after a hold started normal mode: clear the flag and keep
                // measuring; the following release ends it.
                if (m_measureButtonSkipNextUp)
                {
                    m_measureButtonSkipNextUp = false;
                }
                else
                {
                    NormalMeasurement();
                }
            }
        }
        else if (MeasuringMode.None == m_mode)
        {
            // The press frame only resets the hold timer; GetButton is checked only on later
            // frames because of the else-if chain.
            if (Input.GetButtonDown( INPUT_BUTTON_MEASURE ))
            {
                m_measureButtonDuration = 0.0f;
            }
            else if (Input.GetButton( INPUT_BUTTON_MEASURE ))
            {
                // Accumulates how long the button has been held; at 60 fps it passes 0.5 after
                // about 31 frames.
                m_measureButtonDuration += Time.deltaTime;

                if (m_measureButtonDuration > 0.5f)
                {
                    m_measureButtonSkipNextUp = true;
                    // If the start raycast misses, m_mode stays None and this runs again every
                    // frame while the button is still held.
                    NormalMeasurement();
                }
            }
            else if (Input.GetButtonUp( INPUT_BUTTON_MEASURE ))
            {
                // Reached on a release before the 0.5 s hold, or after a hold whose normal-mode
                // start never hit anything.
                AnchoredMeasurement();
            }
        }
    }

    /// <summary>
    /// Same state machine as OnHandleKeyInput, fed by the controller's measuring button; the
    /// manager only calls it in Motion control mode with a controller assigned.
    /// </summary>
    public override void OnHandlerMotionControllerInput(DalvorioHUDMotionController motionController)
    {
        if (!enabled)
        {
            return;
        }

        if (m_mode == MeasuringMode.Anchored)
        {
            if (motionController.GetMeasuringButtonUp())
            {
                AnchoredMeasurement();
            }
        }
        else if (m_mode == MeasuringMode.Normal)
        {
            //we need to disable these first frame bugs
            if (motionController.GetMeasuringButtonUp())
            {
                if (m_measureButtonSkipNextUp)
                {
                    m_measureButtonSkipNextUp = false;
                }
                else
                {
                    NormalMeasurement();
                }
            }
        }
        else if (MeasuringMode.None == m_mode)
        {
            if (motionController.GetMeasuringButtonDown())
            {
                m_measureButtonDuration = 0.0f;
            }
            else if (motionController.GetMeasuringButton())
            {
                m_measureButtonDuration += Time.deltaTime;

                if (m_measureButtonDuration > 0.5f)
                {
                    m_measureButtonSkipNextUp = true;
                    NormalMeasurement();
                }
            }
            else if (motionController.GetMeasuringButtonUp())
            {
                AnchoredMeasurement();
            }
        }
    }

    /// <summary>
    /// Probably the most important method in the Measurement tool - this is the "Main routing method", which starts the
    /// measurement procedure depending first on if there is a current anchored measurement going, and second if we are just
    /// starting a new one.
    /// </summary>
    public void AnchoredMeasurement()
    {
        // Toggles: outside Anchored mode this starts a measurement, inside it the measurement is
        // finished.
        if (m_mode != MeasuringMode.Anchored)
        {
            BeginAnchoredMeasurement();
        }
        else
        {
            EndAnchoredMeasurement();
        }
    }

    private void BeginAnchoredMeasurement()
    {
        //raycast only succeeded if we hit something, so we can really only hit things in anchored mode (no "placing in mid air)
        DalvorioHUDManager.DalvorioHUDHitInfo hitInfo;
        // With a far plane set on the manager, a ray that reaches the plane before any collider
        // still counts as a hit, at the plane.
        bool hitSomething = m_hudManager.PhysicsRaycast(out hitInfo, m_hudManager.GetControlRay());
        if (!hitSomething)
        {
            return;
        }

        // Mode only changes once a start point exists, so a missed click leaves the handler idle.
        m_mode = MeasuringMode.Anchored;

        m_anchorPoint = hitInfo.GetPoint();
        m_anchorNormal = hitInfo.GetNormal();
        float width = m_lineHalfWidth * 2;

        // Both vertices start at the anchor, giving a zero-length line until OnRaycastResult moves
        // vertex 1.
        m_measurementLine = CreateMeasurementLine();
        m_measurementLine.SetMaterial( m_validMaterial );
        m_measurementLine.SetWidth( width, width );
        m_measurementLine.SetPosition( 0, m_anchorPoint );
        m_measurementLine.SetPosition( 1, m_anchorPoint );
        m_measurementLine.SetNormal( 0, m_anchorNormal );
        m_measurementLine.SetNormal( 1, m_anchorNormal );
    }

    private void EndAnchoredMeasurement()
    {
        //the end point has to hit something, otherwise the measurement is discarded
        DalvorioHUDManager.DalvorioHUDHitInfo hitInfo;
        // The end comes from a fresh raycast at release time, not from the last previewed
        // position.
        bool isHit = m_hudManager.PhysicsRaycast( out hitInfo, m_hudManager.GetControlRay() );
        if (!isHit)
        {
            // No surface under the ray at release, so the whole line is discarded.
            Destroy( m_measurementLine.gameObject );
        }
        else
        {
            m_measurementLine.SetPosition( 1, hitInfo.GetPoint() );
            m_measurementLine.SetNormal( 1, hitInfo.GetNormal() );
            m_measurementLine.FinishPlacing();
        }

        // Runs on both paths, so the handler always returns to idle and releases its reference;
        // finished lines remain under the container.
        m_mode = MeasuringMode.None;
        m_measurementLine = null;
    }

    public void NormalMeasurement()
    {
        // Toggles like AnchoredMeasurement, but for lines that follow the surface normal.
        if (m_mode != MeasuringMode.Normal)
        {
            BeginNormalMeasurement();
        }
        else
        {
            EndNormalMeasurement();
        }
    }

    private void BeginNormalMeasurement()
    {
        //raycast only succeeded if we hit something, so we can really only hit things in normal mode (no "placing in mid air)
        DalvorioHUDManager.DalvorioHUDHitInfo hitInfo;
        bool isHit = m_hudManager.PhysicsRaycast( out hitInfo, m_hudManager.GetControlRay() );
        if (!isHit)
        {
            return;
        }

        m_mode = MeasuringMode.Normal;

        Vector3 startPoint = hitInfo.GetPoint();
        Vector3 startNormal = hitInfo.GetNormal();
        float width = m_lineHalfWidth * 2;

        m_measurementLine = CreateMeasurementLine();
        m_measurementLine.SetMaterial( m_validMaterial );
        m_measurementLine.SetWidth( width, width );
        m_measurementLine.SetPosition( 0, startPoint );
        m_measurementLine.SetNormal( 0, startNormal );

        // A second ray from the start point along its normal finds the opposite surface for vertex
        // 1.
        isHit = GetNormalModeEndPoint( startPoint, startNormal, out hitInfo );
        if (!isHit)
        {
            // Hidden rather than destroyed; m_mode is already Normal, so OnRaycastResult can show
            // it again and the next release can still end it.
            m_measurementLine.gameObject.SetActive( false );
            return;
        }

        m_measurementLine.SetPosition( 1, hitInfo.GetPoint() );
        m_measurementLine.SetNormal( 1, hitInfo.GetNormal() );
    }

    private void EndNormalMeasurement()
    {
        DalvorioHUDManager.DalvorioHUDHitInfo hitInfo;
        // Normal mode rebuilds both endpoints from the current ray at release, so the line ends
        // where the user is pointing now.
        bool isHit = m_hudManager.PhysicsRaycast( out hitInfo, m_hudManager.GetControlRay() );
        if (!isHit)
        {
            Destroy( m_measurementLine.gameObject );
        }
        else
        {
            Vector3 startPoint = hitInfo.GetPoint();
            Vector3 startNormal = hitInfo.GetNormal();

            isHit = GetNormalModeEndPoint( startPoint, startNormal, out hitInfo );
            if (!isHit)
            {
                // Either raycast missing discards the line.
                Destroy( m_measurementLine.gameObject );
            }
            else
            {
                m_measurementLine.SetPosition( 0, startPoint );
                m_measurementLine.SetNormal( 0, startNormal );
                m_measurementLine.SetPosition( 1, hitInfo.GetPoint() );
                m_measurementLine.SetNormal( 1, hitInfo.GetNormal() );
                m_measurementLine.FinishPlacing();
            }
        }

        m_mode = MeasuringMode.None;
        m_measurementLine = null;
    }

    private bool GetNormalModeEndPoint(Vector3 point, Vector3 normal, out DalvorioHUDManager.DalvorioHUDHitInfo hitInfo)
    {
        // The ray starts 0.001 units off the surface along the normal, clear of the surface it
        // leaves; for example a hit at (0,0,0) with normal (0,1,0) casts from (0,0.001,0) upward.
        return m_hudManager.PhysicsRaycast( out hitInfo, new Ray( point + normal * 0.001f, normal ) );
    }

    private Transform GetContainerObject()
    {
        // Created lazily and reused for every later line.
        if (null != m_containerObject)
        {
            return m_containerObject;
        }

        m_containerObject = new GameObject( "Dalvorio HUD Measurements" ).transform;
        // Sits at the world origin with no rotation; children added with worldPositionStays false
        // therefore have local coordinates equal to world coordinates.
        m_containerObject.position = Vector3.zero;
        m_containerObject.rotation = Quaternion.identity;
        return m_containerObject;
    }

    private DalvorioHUDMeasurementLine CreateMeasurementLine()
    {
        GameObject lineObj = new GameObject( "Dalvorio Measurement" );
        lineObj.transform.SetParent( GetContainerObject(), false );
        DalvorioHUDMeasurementLine line = lineObj.AddComponent<DalvorioHUDMeasurementLine>();
        // Passes the eye camera so the line's label can face it and follow it.
        line.Initialize( m_labelPrefab, m_hudManager.m_eyeCamera );
        return line;
    }

    /// <summary>
    /// Updates the measurement line currently being placed with the latest raycast result.
    /// </summary>
    public override void OnRaycastResult(bool hitFound, DalvorioHUDManager.DalvorioHUDHitInfo hitInfo, Ray ray)
    {
        // Runs every frame from the manager while the component is enabled; with no measurement in
        // progress there is nothing to update.
        if (MeasuringMode.None == m_mode)
        {
            return;
        }

        //if we aren't hitting anything, hide the measuring line
        if (!hitFound)
        {
            // The current line is hidden, not destroyed, until the ray hits something again.
            if (null != m_measurementLine)
            {
                m_measurementLine.gameObject.SetActive( false );
            }
            return;
        }

        if (m_mode == MeasuringMode.Anchored)
        {
            // Anchored preview: vertex 0 stays at the anchor and vertex 1 follows the hit point.
            m_measurementLine.gameObject.SetActive( true );
            m_measurementLine.SetPosition( 1, hitInfo.GetPoint() );
            m_measurementLine.SetNormal( 1, hitInfo.GetNormal() );
        }
        else if (m_mode == MeasuringMode.Normal)
        {
            // Normal preview recomputes the whole line each frame from the current hit and its
            // normal.
            Vector3 startPoint = hitInfo.GetPoint();
            Vector3 startNormal = hitInfo.GetNormal();
            bool isHit = GetNormalModeEndPoint( startPoint, startNormal, out hitInfo );
            if (!isHit)
            {
                m_measurementLine.gameObject.SetActive( false );
            }
            else
            {
                m_measurementLine.gameObject.SetActive( true );
                m_measurementLine.SetPosition( 0, startPoint );
                m_measurementLine.SetNormal( 0, startNormal );
                m_measurementLine.SetPosition( 1, hitInfo.GetPoint() );
                m_measurementLine.SetNormal( 1, hitInfo.GetNormal() );
            }
        }
    }

    private void OnDisable()
    {
        // Disabling clears every piece of in-progress state so a later enable starts idle; lines
        // already finished are left in the scene.
        m_mode = MeasuringMode.None;
        m_measureButtonDuration = 0.0f;
        m_measureButtonSkipNextUp = false;

        if (null != m_measurementLine)
        {
            Destroy( m_measurementLine.gameObject );
            m_measurementLine = null;
        }
    }
}
