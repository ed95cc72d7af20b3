/*
 * Desktop overlay: a button toggles the window, and mouse clicks on scene objects select or
 * deselect scene elements. A click counts only if it is pressed outside UI and the pointer stays
 * within the EventSystem drag threshold until release. On release, a physics ray from the eye
 * camera looks for an IDalvorioElementInfo on the hit object or its parents and maps it to a
 * GameObject with a DalvorioSceneElement. The click then toggles that element's selection, and any
 * failure along the way clears the selection. Canvas scale changes are passed to every min-size
 * child and to the window layout.
 */
using Dalvorio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DalvorioOverlayUI : DalvorioUI {

    private const string INPUT_BUTTON_TOGGLE_DESKTOP_UI = "[M] Toggle Overlay UI";
    private const string INPUT_BUTTON_SELECT_ELEMENT = "[M] Overlay - Select Element";

    [Tooltip("The main scene camera (in VR setups, typically the \"eye\" camera")]
    public Camera m_eyeCamera;

    public DalvorioUIWindow m_desktopWindow;

    private Vector2 m_clickStartPos;
    private bool m_isValidSelectionClick;
    /// <summary>
    /// Squared distance, so the drag test can use sqrMagnitude; Start overwrites the value with the
    /// EventSystem threshold squared, e.g. 10 px → 100.
    /// </summary>
    private float m_dragThresholdSqr = 10;
    private List<RaycastResult> m_raycastResults = new List<RaycastResult>();

    protected override void Awake() {
        base.Awake();

        // Missing dependencies are only logged; Awake carries on.
        if (null == DalvorioSceneManager.Instance) {
            DalvorioLogger.Error("Dalvorio Desktop UI requires the Dalvorio Scene Manager prefab. Please place a Dalvorio Scene Manager in the scene!");
        }

        if (null == EventSystem.current) {
            DalvorioLogger.Error("Dalvorio Desktop UI requires a Unity EventSystem. Please add a UI -> Event System to the scene!");
        }
    }

    private void Start() {
        // Reads EventSystem.current without a null check, so the EventSystem that Awake only warns
        // about must exist by Start.
        m_dragThresholdSqr = EventSystem.current.pixelDragThreshold;
        m_dragThresholdSqr *= m_dragThresholdSqr;
    }

    private void Update() {
        HandleKeyInput();
    }

    private void HandleKeyInput() {
        if (Input.GetButtonDown(INPUT_BUTTON_TOGGLE_DESKTOP_UI)) {
            m_desktopWindow.ToggleVisibility(false);
        }

        // Three phases: the press records the start and checks for UI, holding watches for a drag,
        // and the release runs selection.
        if (Input.GetButtonDown(INPUT_BUTTON_SELECT_ELEMENT)) {
            m_clickStartPos = Input.mousePosition;
            m_isValidSelectionClick = !DalvorioUtility.IsScreenPointOverUI(Input.mousePosition.x, Input.mousePosition.y, m_raycastResults);
        }
        else if (Input.GetButton(INPUT_BUTTON_SELECT_ELEMENT)) {
            if (m_isValidSelectionClick) {
                Vector2 dragPos = Input.mousePosition;
                // Once the drag passes the threshold the press stays invalid until the next press;
                // e.g. with threshold 100, a move of (6, 8) gives 100 and still counts.
                if ((dragPos - m_clickStartPos).sqrMagnitude > m_dragThresholdSqr) {
                    m_isValidSelectionClick = false;
                }
            }
        }
        else if (m_isValidSelectionClick && Input.GetButtonUp(INPUT_BUTTON_SELECT_ELEMENT)) {
            // Selection runs only for a press that began off UI and never passed the drag
            // threshold.
            HandleSelectionClick(m_clickStartPos);
        }
    }

    private void HandleSelectionClick(Vector2 screenPos) {
        if (DalvorioUtility.IsScreenPointOverUI(Input.mousePosition.x, Input.mousePosition.y, m_raycastResults)) {
            return;
        }

        Ray ray = m_eyeCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        bool hitSomething = Physics.Raycast(ray, out hitInfo);
        if (!hitSomething) {
            // Nothing was hit, deselect current object
            SelectedElement = null;
            return;
        }

        // The search runs up the parents, so clicking any child collider finds the element info on
        // an ancestor.
        IDalvorioElementInfo elementInfo = hitInfo.transform.GetComponentInParent<IDalvorioElementInfo>();
        if (elementInfo == null) {
            // If nothing on the hit object implements DalvorioElementInfo, deselect current object
            SelectedElement = null;
            return;
        }

        // A null result, or no DalvorioSceneElement on the object, clears the selection like a
        // miss.
        GameObject newSelectedObject = DalvorioUtility.GetGameObjectFromElementInfo(elementInfo);
        if (null == newSelectedObject) {
            SelectedElement = null;
            return;
        }

        DalvorioSceneElement selectableObject = newSelectedObject.GetComponent<DalvorioSceneElement>();
        if (null == selectableObject) {
            SelectedElement = null;
            return;
        }

        // Clicking the element that is already selected deselects it; clicking a different element
        // selects it.
        SelectedElement = SelectedElement == selectableObject ? null : selectableObject;
    }

    public void OnCanvasScaleChanged(float canvasScale, float physicalScale) {
        // Passing true includes inactive children, so hidden panels also get the new scale.
        DalvorioUIRectMinSize[] sizeLimits = GetComponentsInChildren<DalvorioUIRectMinSize>(true);
        for (int i = 0, n = sizeLimits.Length; i < n; ++i) {
            sizeLimits[i].ApplyScale(physicalScale);
        }

        m_desktopWindow.UpdateButtonLayout();
    } 
}
