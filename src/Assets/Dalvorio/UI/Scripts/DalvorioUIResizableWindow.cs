/*
 * Resizes the enclosing DalvorioUIWindow when this handle is dragged, either live or through an
 * outline. With m_liveResizing set, each drag event resizes the window and calls OnWindowResized.
 * Otherwise, pointer down spawns an outline copy of the window and drags resize only that outline.
 * When the drag ends, the saved outline size is applied to the window, and pointer up destroys the
 * outline. Start must run before any drag, because it finds the window and the root canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dalvorio;

public class DalvorioUIResizableWindow : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public bool m_liveResizing;
    public RectTransform m_outlinePrefab;

    private DalvorioUIWindow m_window;
    private RectTransform m_windowTransform;
    private RectTransform m_canvas;
    private RectTransform m_outline;
    private Vector2 m_outlineSize;

    private void Start()
    {
        m_window = GetComponentInParent<DalvorioUIWindow>();
        m_windowTransform = m_window.transform as RectTransform;
        m_canvas = m_window.m_rootCanvas.transform as RectTransform;
    }

    public void OnDrag(PointerEventData eventData)
    {
        var canvasRect = m_canvas.rect;
        var targetTransform = m_liveResizing ? m_windowTransform : m_outline;

        var canvasScale = m_canvas.lossyScale;
        var windowScale = m_windowTransform.lossyScale;
        // This is the ratio of window to canvas world scale, used to express the canvas size in
        // the window's units.
        var adjustedScaleX = windowScale.x / canvasScale.x;
        var adjustedScaleY = windowScale.y / canvasScale.y;

        var anchorPos = targetTransform.anchoredPosition;
        var size = targetTransform.sizeDelta;
        var delta = DalvorioUtility.GetEventDeltaInRectSpace(eventData, targetTransform);
        size.x += delta.x;
        // Y is subtracted so that dragging downward, a negative delta, grows the height.
        size.y -= delta.y;

        // Width is capped at the canvas width in window units minus the x position. For example, a
        // canvas of 1000 with ratio 1 and x at 200 allows a width of 800.
        size.x = Mathf.Clamp(size.x, m_window.m_minimumSize.x, (canvasRect.width / adjustedScaleX) - anchorPos.x);
        size.y = Mathf.Clamp(size.y, m_window.m_minimumSize.y, (canvasRect.height / adjustedScaleY) + anchorPos.y);

        targetTransform.sizeDelta = size;

        if (m_liveResizing)
        {
            m_window.OnWindowResized(size.x, size.y);
        }
        else
        {
            // The size is saved separately so OnEndDrag does not rely on the outline, which
            // pointer up destroys.
            m_outlineSize = size;
        }
    }

    private RectTransform CreateResizeOutline(RectTransform windowTransform)
    {
        var outline = Instantiate(m_outlinePrefab);
        outline.SetParent(windowTransform.parent, false);
        outline.SetAsLastSibling();
        outline.anchorMin = windowTransform.anchorMin;
        outline.anchorMax = windowTransform.anchorMax;
        outline.pivot = windowTransform.pivot;
        outline.position = windowTransform.position;
        outline.sizeDelta = windowTransform.sizeDelta;
        outline.localScale = windowTransform.localScale;
        return outline;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (m_liveResizing)
        {
            return;
        }

        // Clears any outline left from an earlier press before making a new one.
        DestroyOutline();
        m_outline = CreateResizeOutline(m_windowTransform);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_liveResizing)
        {
            return;
        }

        DestroyOutline();
    }

    private void DestroyOutline()
    {
        if (null == m_outline)
        {
            return;
        }

        Destroy(m_outline.gameObject);
        m_outline = null;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_liveResizing)
        {
            return;
        }

        m_windowTransform.sizeDelta = m_outlineSize;
        m_window.OnWindowResized(m_outlineSize.x, m_outlineSize.y);
    }
}
