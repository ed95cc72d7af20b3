/*
 * Keeps the overlay showing the element under the HUD manager's ray and lets a button toggle it.
 * The toggle flips this component's enabled flag: OnEnable shows the current element and OnDisable
 * hides the overlay. OnElementInfoChanged refreshes the overlay only while the component is
 * enabled, because the manager skips disabled handlers.
 */
using UnityEngine;

public class DalvorioHUDOverlayHandler : DalvorioHUDManager.RaycastHandler
{
    private const string INPUT_BUTTON_TOGGLE_OVERLAY = "[M] HUD - Toggle Overlay";

    public DalvorioHUDOverlay m_overlay;
    public Vector3 m_overlayScreenOffset;
    public Vector3 m_overlayVROffset;

    private void Awake()
    {
        bool isScreenDisplay = m_hudManager.m_displayMode == DalvorioHUDManager.DisplayMode.Screen;
        
        // Parenting to the eye camera makes the overlay follow the view; this needs m_hudManager
        // assigned before Awake.
        m_overlay.transform.parent = m_hudManager.m_eyeCamera.transform;
        m_overlay.transform.localPosition = isScreenDisplay ? m_overlayScreenOffset : m_overlayVROffset;
        m_overlay.transform.localRotation = Quaternion.identity;
    }

    public override void OnHandleKeyInput()
    {
        // The manager calls this even while the component is disabled, which is what makes turning
        // it back on possible.
        if (Input.GetButtonDown(INPUT_BUTTON_TOGGLE_OVERLAY))
        {
            enabled = !enabled;
        }
    }

    public override void OnElementInfoChanged(Dalvorio.IDalvorioElementInfo currentElement, Dalvorio.IDalvorioElementInfo previousElement, DalvorioHUDManager.DalvorioHUDHitInfo hitInfo, Ray ray)
    {
        ShowOverlay( currentElement );
    }

    private void OnEnable()
    {
        ShowOverlay( m_hudManager.m_currentElementInfo );
    }

    private void OnDisable()
    {
        ShowOverlay( null );
    }

    private void ShowOverlay( Dalvorio.IDalvorioElementInfo elementInfo )
    {
        // A null element, such as looking at empty space or at the far plane, hides the overlay.
        if (null == elementInfo)
        {
            m_overlay.gameObject.SetActive( false );
        }
        else
        {
            m_overlay.gameObject.SetActive( true );
            m_overlay.UpdateOverlay( elementInfo );
        }
    }
}
