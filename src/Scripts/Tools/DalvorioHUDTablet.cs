/*
 * A world-space HUD tablet window. Initialize gives its canvas the HUD eye camera, parents it and
 * places it with an offset and rotation chosen by the HUD control mode. Keyboard buttons or
 * motion-controller buttons show or hide it, or open the element info panel for the HUD manager's
 * current element. Mouse wheel or controller axis input is turned into scroll events for its
 * ScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DalvorioHUDTablet : DalvorioHUDManager.HUDTool {

    private const string INPUT_BUTTON_TOGGLE_TABLET = "[M] HUD - Toggle Tablet";
    private const string INPUT_AXIS_MOUSE_SCROLL_WHEEL = "Mouse ScrollWheel";

    public Canvas m_canvas;
    public DalvorioUIWindow m_window;
    public DalvorioUIElementInfoPanel m_elementInfoPanel;

    [Header("Mouse Control")]
    public Vector3 m_tabletMouseOffset;
    public Vector3 m_tabletMouseRotation;

    [Header("Look Control")]
    public Vector3 m_tabletLookOffset;
    public Vector3 m_tabletLookRotation;

    [Header("Motion Control")]
    public Vector3 m_tabletMotionOffset;
    public Vector3 m_tabletMotionRotation;

    [Header("Scrolling")]
    public ScrollRect m_scrollRect;
    public RectTransform m_scrollBar;
    public float m_mouseWheelScrollMultiplier = 300;
    public float m_motionAxisScrollMultiplier = 100;

    public void Initialize(Transform parentTransform) {
        m_canvas.worldCamera = m_hudManager.m_eyeCamera;

        transform.SetParent(parentTransform);
        transform.localRotation = Quaternion.identity;

        // Any control mode other than Mouse or Look falls through to the motion offsets.
        if (m_hudManager.m_controlMode == DalvorioHUDManager.ControlMode.Mouse) {
            transform.localPosition = m_tabletMouseOffset;
            transform.localRotation = Quaternion.Euler(m_tabletMouseRotation);
        }
        else if (m_hudManager.m_controlMode == DalvorioHUDManager.ControlMode.Look) {
            transform.localPosition = m_tabletLookOffset;
            transform.localRotation = Quaternion.Euler(m_tabletLookRotation);
        }
        else {
            transform.localPosition = m_tabletMotionOffset;
            transform.localRotation = Quaternion.Euler(m_tabletMotionRotation);
        }
    }

    public override void OnHandleKeyInput() {
        if (Input.GetButtonDown(INPUT_BUTTON_TOGGLE_TABLET)) {
            // When hidden, this button opens element info instead of a plain show, so it does
            // nothing if no element info is current.
            if (gameObject.activeSelf) {
                Hide();
            }
            else {
                ShowElementInfo();
            }
        }
    }

    private void ShowElementInfo() {
        // With no current element info, the tablet's visibility and panel stay as they are.
        if (m_hudManager.m_currentElementInfo == null) {
            return;
        }

        Show(false);
        m_window.SetActivePanel(m_elementInfoPanel);
        m_elementInfoPanel.UpdateElementInfo(m_hudManager.m_currentElementInfo);
    }

    public void Show(bool resetToHome) {
        gameObject.SetActive(true);
        m_window.Show(resetToHome);
    }

    public void Hide() {
        m_window.Hide(false);
        gameObject.SetActive(false);
    }

    public void ToggleVisibility() {
        if (gameObject.activeSelf) {
            Hide();
        }
        else {
            Show(false);
        }
    }

    public override void OnHandlerMotionControllerInput(DalvorioHUDMotionController motionController) {
        if (motionController.GetTabletToggleButtonDown()) {
            ToggleVisibility();
        }
        // The update button shows the tablet if needed and refreshes the info panel with the
        // current element.
        if (motionController.GetTabletUpdateButtonDown()) {
            ShowElementInfo();
        }
        // The axis is scaled into scroll units on every call; e.g. axis 0.5 * 100 = 50.
        Scroll(motionController.GetTabletScrollAxis() * m_motionAxisScrollMultiplier);
    }

    // Scrolls as the scroll rect does for a scroll wheel event of that delta (in content units; up is positive).
    private void Scroll(float delta) {
        // A zero delta sends no event, so idle frames leave the scroll position alone.
        if (0 != delta) {
            m_scrollRect.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, delta) });
        }
    }

    private void Update() {
        // Update runs only while the GameObject is active, so wheel scrolling applies only when
        // the tablet is shown; e.g. wheel 0.1 * 300 = 30.
        Scroll(Input.GetAxis(INPUT_AXIS_MOUSE_SCROLL_WHEEL) * m_mouseWheelScrollMultiplier);
    }

}
