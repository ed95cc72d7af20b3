using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A HUD overlay system for the Dalvorio data model.
/// <para>
/// The HUD can be configured for display on either a 2D screen or in VR (Oculus
/// Rift so far). Control is also flexible, and can either be done via mouse /
/// keyboard (mainly for testing and development of new HUD tools) or with an
/// Oculus Touch controller. When VR and Oculus Touch are used, the controls are
/// more or less independent of the VR healset's viewpoint, but when the mouse is
/// used two different control methods are provided - "looking" and directional.
/// Looking mode is what you would expect in a first-person game, where the
/// eye camera's position moves a ray cast from the center of the view. Directional
/// mode uses the mouse cursor position directly, converting it to a raycast just
/// like any other Unity UI element does with the main camera.
/// </para>
/// <para>
/// The Dalvorio HUD tools provided are a tablet "dashboard" which contain information
/// about the entity the user is viewing, and is also a home for navigating
/// models. <see cref="DalvorioHUDTablet"/> A measuring tool that allows for
/// easy measuring anywhere in the model, quickly finding out distances
/// between elements. <see cref="DalvorioHUDMeasurementHandler"/> A tool for
/// making notes on elements and building relationships between elements and other
/// bits of information like research.
/// </para>
/// </summary>
public class DalvorioHUDManager : DalvorioUI
{
    /// <summary>
    /// Different methods of input that the HUD will accept.
    /// </summary>
    public enum ControlMode
    {
        Mouse,
        Look,
        Motion
    }

    /// <summary>
    /// Possible display targets for the HUD.
    /// </summary>
    public enum DisplayMode
    {
        Screen,
        VR
    }

    /// <summary>
    /// A convenience/abstraction wrapper around <see cref="RaycastHit"/>. Real <see cref="RaycastHit"/>s
    /// can have their distances and points modified when their raycast was hitting
    /// something which is not actually the <see cref="Mesh"/> being raycasted. The primary
    /// example of this is the Far Plane functionality, which allows raycasts to behave in
    /// a way similar to how Ray.GetPoint() works. When a normal Raycast hits the far plane
    /// before hitting any actual colliders, the information about this is stored directly
    /// in a <see cref="DalvorioHUDHitInfo"/> instead of in a <see cref="RaycastHit"/>.
    /// </summary>
    public struct DalvorioHUDHitInfo
    {
        /// <summary>
        /// The original Unity <see cref="RaycastHit"/>. If you are not using the Far Plane
        /// functionality, or are sure that the Far Plane will not be hit before a collider
        /// when you use <see cref="PhysicsRaycast"/>, then you can continue to use
        /// <see cref="RaycastHit"/>s normally.
        /// </summary>
        public RaycastHit raycastHit;
        /// <summary>
        /// <code>true</code> if the last raycast did not hit any colliders before hitting the far plane.
        /// </summary>
        public bool hitFarPlane;
        /// <summary>
        /// The distance from the ray's origin to the far plane. Only valid when <see cref="hitFarPlane"/> is <code>true</code>.
        /// </summary>
        public float farPlaneDistance;
        /// <summary>
        /// The point of impact on the far plane. Only valid when <see cref="hitFarPlane"/> is <code>true</code>.
        /// </summary>
        public Vector3 farPlanePoint;
        /// <summary>
        /// The normal direction of the point of hitting the far plane. Only valid when <see cref="hitFarPlane"/> is <code>true</code>.
        /// </summary>
        public Vector3 farPlaneNormal;

        /// <summary>
        /// Returns the distance from the ray's origin to the hit point, whether from a far plane hit or an actual collider hit.
        /// </summary>
        /// <returns></returns>
        public float GetDistance()
        {
            // raycastHit holds no collider hit when the far plane was hit, so hitFarPlane decides
            // which source is read. GetPoint and GetNormal follow the same rule.
            return hitFarPlane ?
                farPlaneDistance : raycastHit.distance;
        }

        /// <summary>
        /// Returns the point of impact, whether from a far plane hit or an actual collider hit.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetPoint()
        {
            return hitFarPlane ?
                farPlanePoint : raycastHit.point;
        }

        /// <summary>
        /// Returns the normal of the ray impact point., whether from a far plane hit or an actual collider hit.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetNormal()
        {
            return hitFarPlane ?
                farPlaneNormal : raycastHit.normal;
        }
    }

    /// <summary>
    /// The base class for Dalvorio HUD tools, which offer general functionality for giving
    /// the tools access to HUD features like input handling.
    /// </summary>
    public abstract class HUDTool : MonoBehaviour
    {
        /// <summary>
        /// Nothing in these files assigns this. It must be set before the tool runs: the overlay
        /// handler reads it in its own Awake, and the measurement handler calls it for every
        /// raycast.
        /// </summary>
        public DalvorioHUDManager m_hudManager;

        /// <summary>
        /// Called when key input updates are done. Can be overridden to implement
        /// key-specific functionality (for example the <see cref="DalvorioHUDOverlayHandler"/> overlay
        /// is toggled on an input button press by this method).
        /// HUD tools can override this method to use keyboard input events, which are
        /// handled by a central poller in <see cref="DalvorioHUDManager"/>. This
        /// method is called once per frame.
        /// </summary>
        public virtual void OnHandleKeyInput() { }

        /// <summary>
        /// Called once per frame with the motion controller when motion control is active.
        /// </summary>
        /// <param name="motionController"></param>
        public virtual void OnHandlerMotionControllerInput(DalvorioHUDMotionController motionController) { }
    }

    /// <summary>
    /// HUD tools which need their functionality triggered by raycast results (such as the
    /// lookat overlay or the overlay measurement tools) should override this class instead of
    /// <see cref="HUDTool"/>, which provides additional hooks for handling raycast results.
    /// <see cref="HUDTool"/>s which do not extend <see cref="RaycastHandler"/> will  not
    /// participate in raycasting on the HUD.
    /// </summary>
    public abstract class RaycastHandler : HUDTool
    {
        /// <summary>
        /// Overriding this method gives tools the ability to implement behavior
        /// on a per-raycast (per-frame) basis. The most basic example of this
        /// is the overlay, which displays information about an element and is
        /// triggered by this method. Another example would be the measurement
        /// tools giving users the ability to draw rudimentary measurements on
        /// the front of elements in a section's blueprint.
        /// </summary>
        public virtual void OnRaycastResult(bool hitFound, DalvorioHUDHitInfo hitInfo, Ray ray) { }

        /// <summary>
        /// Overriding this method gives tools the ability to implement behavior
        /// triggered when the view of the user switches from one element to another.
        /// </summary>
        public virtual void OnElementInfoChanged(Dalvorio.IDalvorioElementInfo currentElement, Dalvorio.IDalvorioElementInfo previousElement, DalvorioHUDHitInfo hitInfo, Ray ray) { }
    }

    /// <summary>
    /// Only the overlay handler reads this, to pick its screen or VR offset.
    /// </summary>
    public DalvorioHUDManager.DisplayMode m_displayMode;
    /// <summary>
    /// Awake reads this to activate the controller and pick the tablet's parent, so changing it
    /// later does not reparent the tablet. GetControlRay and LateUpdate read it on every call.
    /// </summary>
    public DalvorioHUDManager.ControlMode m_controlMode;

    [Tooltip("The main camera's root transform - typically just the main camera's object (in VR setups, typically the eye camera's root or \"body\" object)")]
    public Transform m_bodyTransform;
    [Tooltip("The main scene camera (in VR setups, typically the \"eye\" camera")]
    public Camera m_eyeCamera;
    public DalvorioHUDMotionController m_motionController;
    public DalvorioHUDTablet m_tablet;

    /// <summary>
    /// Rewritten every frame by UpdateElementInfo. It is null when nothing is hit, when the far
    /// plane is hit, or when the hit object carries no element.
    /// </summary>
    [HideInInspector]
    public Dalvorio.IDalvorioElementInfo m_currentElementInfo;

    //List of all HUD Tools.
    public List<HUDTool> m_hudTools;

    //List of HUD Tools which extend RaycastHandler.
    private List<RaycastHandler> m_raycastHandlers;

    //A cached collider representing the tablet, which is used to >test< raycasts from the user's eyes to the tablet
    private Collider m_tabletCollider;

    //As a preference, when the tablet turns on, an infinite "far plane" is created on the part of the model the user is looking at.
    //This allows for a much more intuitive tablet experience than other possible options, because it allows the user to place the
    //model standee in the float in the center of their view, instead of on the actual surface being looked at, and in the 3D world
    //it would be inappropriate to push the tablet up against the object, so without a far plane there would be a weird disconnect
    //between the tablet and the object being viewed, and we would have to zoom the camera in a different way (like specifically moving
    //the eye camera forward) rather than just letting the user move their hand, wrist, or mouse.
    //
    //This functionality is provided WITHOUT changing the positions of anything by dynamically making a raycasing solution which tests
    //for a collision either with the colliders, or, if no collider is hit before reaching an infinite distance, with the "far plane"
    //instead of just raycasting to the first thing in the direction it is pointing. Most HUD tools were only designed with ordinary
    //raycast usecases in mind, so it was necessary to wrap Raycast() and provide a hybrid collider/plane raycast solution in one function.
    private Plane m_farPlane;
    /// <summary>
    /// False until SetFarPlane succeeds, so PhysicsRaycast behaves like a plain Physics.Raycast by
    /// default.
    /// </summary>
    private bool m_useFarPlane;

    //may be useful for debug features
    public bool m_raycastingEnabled = true;
    
    /// <summary>
    /// Unity Lifecycle Method - called when the component instance is first created (but only once), before its object is enabled.
    /// </summary>
    protected override void Awake()
    {
        // Tools are sorted first. The controller is activated and positioned before
        // InitializeTablet asks it for the secondary-hand transform.
        base.Awake();
        InitializeTools();
        InitializeController();
        InitializeTablet();
    }

    /// <summary>
    /// On Awake, cache all of the tools which do raycasting, so that the per-frame tick only has to run
    /// the raycast functions on tools which actually do handle raycast events.
    /// </summary>
    private void InitializeTools()
    {
        // The list is built once. A tool added to m_hudTools after Awake still gets input
        // callbacks, but never raycast or element-change callbacks.
        m_raycastHandlers = new List<RaycastHandler>();
        for (int i = 0, count = m_hudTools.Count; i < count; i++)
        {
            HUDTool tool = m_hudTools[i];
            RaycastHandler raycastHandler = tool as RaycastHandler;
            if (null != raycastHandler)
            {
                m_raycastHandlers.Add(raycastHandler);
            }
        }
    }

    private void InitializeController()
    {
        // Outside Motion mode the controller object is left exactly as it is in the scene.
        if (m_controlMode != ControlMode.Motion)
        {
            return;
        }

        // A missing controller is tolerated. GetControlRay then returns a default ray and motion
        // input is skipped.
        if (null == m_motionController)
        {
            return;
        }

        m_motionController.gameObject.SetActive(true);
        m_motionController.InitializePosition(m_bodyTransform);
    }

    /// <summary>
    /// On awake, hide the tablet and cache a <see cref="Collider"/> on the tablets which
    /// can be raycast to just for "is the user looking at the tablet" checks
    /// </summary>
    private void InitializeTablet()
    {
        // m_tablet is required here, with no null check. Its Collider is what
        // IsUserLookingAtTablet casts against.
        m_tabletCollider = m_tablet.GetComponent<Collider>();
        m_tablet.Hide();

        // In Motion mode the tablet rides on the secondary hand. Otherwise it goes on the camera's
        // parent, so it follows the body rather than the camera itself.
        Transform tabletParentTransform = m_controlMode == ControlMode.Motion ?
            (null == m_motionController ? null : m_motionController.GetControllerTransform( DalvorioHUDMotionController.Hand.Secondary )) :
            m_eyeCamera.transform.parent;

        // With no parent, Initialize is skipped and the tablet stays hidden.
        if (null != tabletParentTransform)
        {
            m_tablet.Initialize( tabletParentTransform );
        }
    }

    /// Main Loop
    /// -----------------------------------------
    /// Unity Lifecycle Method - called once per frame (by default...)
    private void Update()
    {
        // While disabled, m_currentElementInfo keeps its last value and handlers get no raycast
        // callbacks. Input still runs in LateUpdate.
        if (m_raycastingEnabled)
        {
            DoSceneRaycast();
        }
    }

    /// <summary>
    /// Make a raycast from the current "look" viewpoint to figure out what object the user is
    /// looking at, and update the overlay if it has changed.
    /// </summary>
    private void DoSceneRaycast()
    {
        Ray ray = GetControlRay();

        DalvorioHUDHitInfo hitInfo;
        // One raycast per frame is shared by every handler, so all of them see the same hit.
        bool hitFound = PhysicsRaycast(out hitInfo, ray);

        // This must run before the handler loop so that m_currentElementInfo and the change event
        // are already current when OnRaycastResult fires.
        UpdateElementInfo(hitFound, hitInfo, ray);

        //there can be many raycast handlers (if you impliment your own custom ones or inherit them as a base class).
        //each of them get's ticked
        for (int j = 0, count = m_raycastHandlers.Count; j < count; j++)
        {
            RaycastHandler raycastHandler = m_raycastHandlers[j];
            // enabled is checked every frame, so a toggled handler starts or stops receiving
            // results on the next frame.
            if (raycastHandler.enabled)
            {
                raycastHandler.OnRaycastResult(hitFound, hitInfo, ray);
            }
        }
    }
    

    /// <summary>
    /// Input routing and HUD Tool forwarding.
    /// <para>
    /// Key and Motion Controller input events are handled by <see cref="HUDTool"/>s
    /// rather than some big centralized switch statement, giving HUD tools as much
    /// control over input as they need, while still providing a nice centralized
    /// way to receive input from the hardware / OS and related things.
    /// </para>
    /// When you add a new HUDTool to the <see cref="m_hudTools"/>, it will have its <see cref="HUDTool.OnHandleKeyInput()"/> 
    /// method triggered once per frame unconditionally, and if you are using motion controllers, also
    /// the OnHandleMotionInput method as well. It's important that HUD Tools happen in there own properly
    /// namespaced functions, because this is done late in the frame, after all of the raycasting has updated.
    /// </summary>
    private void LateUpdate()
    {
        // The same flag gates both the central motion step and each tool's motion callback, so a
        // missing controller disables both.
        bool isMotionControl = m_controlMode == ControlMode.Motion && m_motionController != null;
        if (isMotionControl)
        {
            HandleMotionInput( m_motionController );
        }

        // Every tool gets key input even while disabled. This is how the overlay handler can
        // re-enable itself, and why tools that must stay quiet check enabled themselves.
        for (int i = 0, count = m_hudTools.Count; i < count; i++)
        {
            HUDTool tool = m_hudTools[i];
            tool.OnHandleKeyInput();

            if (isMotionControl)
            {
                tool.OnHandlerMotionControllerInput( m_motionController );
            }
        }
    }

    private void HandleMotionInput(DalvorioHUDMotionController motionController)
    {
        //not much to do here right now, all of that's in the tools. In the future, the "control ray" may
        //need to be made available as a transform, which this method can manage.
    }

    /// <summary>
    /// <para>
    /// Get a ray to use for raycasting from the correct "body" depending on the current <see cref="ControlMode"/>.
    /// Mouse control means using the mouse cursor's position itselfget the normal projection ray on the mouse screen
    /// position (like any other UI element uses), Look control means using the headset / camera position plus the
    /// forward direction, and Motion control means using the controller's position plus forward direction.
    /// </para>
    /// <para>
    /// This method is used for all raycast based logic, so other than input events, it is the place to look when
    /// thinking about HUD control behaviors.
    /// </para>
    ///
    /// </summary>
    public Ray GetControlRay()
    {
        switch (m_controlMode)
        {
            case ControlMode.Mouse:
                return m_eyeCamera.ScreenPointToRay(Input.mousePosition);

            case ControlMode.Motion:

                Transform controllerTransform = null == m_motionController ? null : m_motionController.GetControllerTransform( DalvorioHUDMotionController.Hand.Primary );
                // A default Ray has zero origin and zero direction.
                if (null == controllerTransform)
                {
                    //we can't raycast if we don't have a reference to the primary controller
                    return new Ray();
                }

                //with a controller, the ray is just cast from the hand
                return new Ray( controllerTransform.position, controllerTransform.forward );

            // Look mode, and any value not listed above.
            default:
                //look controlmode
                return new Ray( m_eyeCamera.transform.position, m_eyeCamera.transform.forward );
        }
    }

    /// <summary>
    /// Call this method to enable using a Far Plane for this raycasting. This can be useful for
    /// character flythough, if the user is in "indoor" mode (aka, on the floor, maybe walking around)
    /// they would probably want to to a close-range raycast, but if they are in "outdoor" mode hovering
    /// above (like a model standee), they may want to raycast the first hit to a far plane (like a floor).
    ///
    /// </summary>
    public void SetFarPlane()
    {
        // Clear first so the raycast below hits real colliders rather than the old plane. If it
        // then misses, the far plane stays off.
        ClearFarPlane();

        //create a far plane right where the "look" ray last hit frame. If we can't get the
        //hit collider, just don't do anything (the user might be looking at an emptry space
        //or something where there are no meshes with a collider yet, etc.)
        DalvorioHUDHitInfo hitInfo;
        if (!PhysicsRaycast( out hitInfo, GetControlRay() ))
        {
            return;
        }

        // The plane passes through the hit point and faces along the surface normal, so later rays
        // stop there if no collider is closer.
        SetFarPlane( new Plane( hitInfo.GetNormal(), hitInfo.GetPoint() ) );
    }

    /// <summary>
    /// Sets the HUD manager to use a far plane on raycast collisions. For more info, see:
    /// <see cref="SetFarPlane()"/>
    /// </summary>
    /// <param name="plane"></param>
    public void SetFarPlane( Plane plane )
    {
        m_farPlane = plane;
        m_useFarPlane = true;
    }

    /// <summary>
    /// Call this method to disable the use of the far plane in <see cref="PhysicsRaycast(out DalvorioHUDHitInfo,Ray)"/> calls.
    /// </summary>
    public void ClearFarPlane()
    {
        m_useFarPlane = false;
    }

    /// <summary>
    /// A wrapper around <see cref="Physics.Raycast(Ray,out RaycastHit)"/>  which is able to safely handle when
    /// the raycast result hits the <see cref="m_farPlane"/>, if <see cref="m_useFarPlane"/> is true.
    /// </summary>
    public bool PhysicsRaycast(out DalvorioHUDHitInfo hitInfo, Ray ray)
    {
        //this method is very important - it abstracts the RaycastHit creation to also support
        //the m_farPlane type of raycast operation, for when there is free flow between "outdoor"
        //and "indoor" viewpoints, meaning that sometimes the user will be "looking" at the dessert
        //against the night sky far away, and other times they could be looking at someting very
        //nearby.

        hitInfo = new DalvorioHUDHitInfo();
        // This becomes true only on the last path below, once no collider lies before the plane.
        hitInfo.hitFarPlane = false;

        if (!m_useFarPlane)
        {
            return Physics.Raycast(ray, out hitInfo.raycastHit);
        }

        float distanceAlongRayToFarPlane;
        bool hitFarPlane = m_farPlane.Raycast( ray, out distanceAlongRayToFarPlane );
        // Plane.Raycast fails when the ray is parallel to the plane or points away from it. A
        // distance of zero or less means the plane is not ahead, so the unlimited raycast is used.
        if (!hitFarPlane || distanceAlongRayToFarPlane <= 0.0)
        {
            return Physics.Raycast( ray, out hitInfo.raycastHit );
        }

        // Capping at the plane distance lets the plane win over anything beyond it. For example,
        // with the plane at 10 and a collider at 12, the far plane is reported at 10.
        bool hasRealHit = Physics.Raycast( ray, out hitInfo.raycastHit, distanceAlongRayToFarPlane );
        if (hasRealHit)
        {
            return true;
        }

        // A far-plane hit still returns true, so tools can place points on it. UpdateElementInfo
        // treats it as looking at no element.
        hitInfo.hitFarPlane = true;
        hitInfo.farPlaneDistance = distanceAlongRayToFarPlane;
        hitInfo.farPlanePoint = ray.GetPoint( distanceAlongRayToFarPlane );
        hitInfo.farPlaneNormal = m_farPlane.normal;
        return true;
    }

    /// <summary>
    /// This method exists to be a wrapper around <see cref="Collider.Raycast(Ray,out RaycastHit,float)"/>,
    /// which is the raycasting method which is guaranteed to only detect that particular collider, and
    /// never anything else (normal <see cref="Physics.Raycast(Ray,out RaycastHit)"/>s will detect all colliders).
    /// </summary>
    /// <param name="hitInfo"></param>
    /// <param name="collider"></param>
    /// <param name="ray"></param>
    /// <param name="maxDistance"></param>
    /// <returns></returns>
    public bool ColliderRaycast(out RaycastHit hitInfo, Collider collider, Ray ray, float maxDistance)
    {
        // Only this collider is tested, so other colliders and the far plane never block it.
        return collider.Raycast( ray, out hitInfo, maxDistance );
    }

    /// <summary>
    /// Update the info about the most recent thing the user was looking at. This method fires the
    /// <see cref="RaycastHandler.OnElementInfoChanged(Dalvorio.IDalvorioElementInfo,Dalvorio.IDalvorioElementInfo, DalvorioHUDHitInfo,Ray)"/>
    /// event on all classes which extend <see cref="RaycastHandler"/> which have their <see cref="MonoBehaviour.enabled"/>
    /// boolean true, and are part of the <see cref="m_raycastHandlers"/> collection for this instance. 
    /// </summary>
    private void UpdateElementInfo(bool hitFound, DalvorioHUDHitInfo hitInfo, Ray ray )
    {
        Dalvorio.IDalvorioElementInfo previousElement = m_currentElementInfo;
        // The far plane is not an element, so hitting it counts the same as a miss.
        if (!hitFound || hitInfo.hitFarPlane)
        {
            m_currentElementInfo = null;
            if (previousElement != m_currentElementInfo)
            {
                ElementInfoChanged( m_currentElementInfo, previousElement, hitInfo, ray );
            }
            return;
        }

        // The element component is looked up on the collider's parent, not on the collider's own
        // object. A collider at the scene root yields no element.
        Transform hitParent = hitInfo.raycastHit.transform.parent;
        if (null == hitParent)
        {
            m_currentElementInfo = null;
            if (previousElement != m_currentElementInfo)
            {
                ElementInfoChanged( m_currentElementInfo, previousElement, hitInfo, ray );
            }
            return;
        }

        Dalvorio.IDalvorioElementInfo dalvorioElement = hitParent.GetComponent<Dalvorio.IDalvorioElementInfo>();
        
        // This also returns when both are null, so no event fires while looking at non-element
        // colliders.
        if (dalvorioElement == m_currentElementInfo)
        {
            //still looking at the same thing, no change needed
            return;
        }

        if (dalvorioElement == null)
        {
            //raycast hit colliders but no Dalvorio elements
            m_currentElementInfo = null;
            if (previousElement != m_currentElementInfo)
            {
                ElementInfoChanged( m_currentElementInfo, previousElement, hitInfo, ray );
            }
            return;
        }

        m_currentElementInfo = dalvorioElement;
        if (previousElement != m_currentElementInfo)
        {
            ElementInfoChanged( m_currentElementInfo, previousElement, hitInfo, ray );
        }
    }

    /// <summary>
    /// This method fires the the
    /// <see cref="RaycastHandler.OnElementInfoChanged(Dalvorio.IDalvorioElementInfo,Dalvorio.IDalvorioElementInfo,DalvorioHUDHitInfo,Ray)"/>
    /// event on all classes which extend <see cref="RaycastHandler"/> which have their <see cref="MonoBehaviour.enabled"/>
    /// boolean true, and are part of the <see cref="m_raycastHandlers"/> collection for this instance.
    /// </summary>
    private void ElementInfoChanged(Dalvorio.IDalvorioElementInfo currentElement, Dalvorio.IDalvorioElementInfo previousElement, DalvorioHUDHitInfo hitInfo, Ray ray)
    {
        // Fires once per change, only from UpdateElementInfo and before that frame's
        // OnRaycastResult.
        for (int i = 0, count = m_raycastHandlers.Count; i < count; i++)
        {
            RaycastHandler handler = m_raycastHandlers[i];
            if (handler.enabled)
            {
                handler.OnElementInfoChanged( currentElement, previousElement, hitInfo, ray );
            }
        }
    }

    /// <summary>
    /// Cast a ray from the current viewpoint to see if the tablet is in view.
    /// <para>
    /// Because the "infinite far plane" feature is enabled, we need another method of raycasting to figure out if the
    /// tablet is between the user's viewpoint and the first object, because a normal Physics.Raycast won't detect
    /// anything between the user and the first collider being hit, because we fire rays to a far plane instead of
    /// to the first colliders hit.
    /// </para>
    /// </summary>
    public bool IsUserLookingAtTablet()
    {
        //can't look at it if it's off!
        if (!m_tablet.gameObject.activeInHierarchy)
        {
            // An inactive tablet is never reported as looked at, even though its collider
            // reference is still cached.
            return false;
        }

        RaycastHit hitInfo;
        // The cast is limited to 100 units. It sees the tablet even when the far plane or another
        // collider is nearer along the ray.
        return ColliderRaycast( out hitInfo, m_tabletCollider, GetControlRay(), 100.0f );
    }
}
