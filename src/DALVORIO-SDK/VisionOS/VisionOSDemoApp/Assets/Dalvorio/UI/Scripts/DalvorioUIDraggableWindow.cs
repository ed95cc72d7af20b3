/*
 * Moves the enclosing DalvorioUIWindow while it is dragged, keeps it inside the root canvas, and
 * calls OnWindowMoved once when the drag ends. Start must run before dragging, because it finds
 * the window and the canvas. Both handlers do nothing when m_allowDragging is false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DalvorioUIDraggableWindow : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public bool m_allowDragging = true;

    private DalvorioUIWindow m_window;
    private RectTransform m_windowTransform;
    private RectTransform m_canvas;

    private void Start()
    {
        m_window = GetComponentInParent<DalvorioUIWindow>();
        m_windowTransform = m_window.transform as RectTransform;
        m_canvas = m_window.m_rootCanvas.transform as RectTransform;
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!m_allowDragging)
        {
            return;
        }

        var anchorPos = m_windowTransform.anchoredPosition;
        var deltaPos = Dalvorio.DalvorioUtility.GetEventDeltaInRectSpace(eventData, m_windowTransform);
        var canvasScale = m_canvas.lossyScale;
        var windowScale = m_windowTransform.lossyScale;
        var adjustedScaleX = windowScale.x / canvasScale.x;
        var adjustedScaleY = windowScale.y / canvasScale.y;

        // The delta is scaled by the window-to-canvas world scale ratio before the window moves.
        anchorPos.x += deltaPos.x * adjustedScaleX;
        anchorPos.y += deltaPos.y * adjustedScaleY;

        var canvasRect = m_canvas.rect;
        var targetRect = m_windowTransform.rect;

        // Keeps x between 0 and the canvas width minus the scaled window width, and y between 0
        // and minus the leftover height. For example, a 1920x1080 canvas and a 400x300 window at
        // ratio 1 allow x from 0 to 1520 and y from -780 to 0.
        anchorPos.x = Mathf.Clamp(anchorPos.x, 0, canvasRect.width - (targetRect.width * adjustedScaleX));
        anchorPos.y = Mathf.Clamp(anchorPos.y, targetRect.height * adjustedScaleY - canvasRect.height, 0);

        m_windowTransform.anchoredPosition = anchorPos;
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!m_allowDragging)
        {
            return;
        }

        m_window.OnWindowMoved();
    }
}
