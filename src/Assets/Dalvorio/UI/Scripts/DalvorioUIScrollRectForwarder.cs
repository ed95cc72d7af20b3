/*
 * Relays every drag and scroll event this object receives to m_scrollRect, so a child that would
 * otherwise catch these events still lets the scroll view scroll. Each handler invokes the
 * matching ExecuteEvents function on the scroll rect with the same event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DalvorioUIScrollRectForwarder : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
{
    public ScrollRect m_scrollRect;

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        ExecuteEvents.initializePotentialDrag.Invoke(m_scrollRect, eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        ExecuteEvents.beginDragHandler.Invoke(m_scrollRect, eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        ExecuteEvents.endDragHandler.Invoke(m_scrollRect, eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        ExecuteEvents.dragHandler.Invoke(m_scrollRect, eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
        ExecuteEvents.scrollHandler.Invoke(m_scrollRect, eventData);
    }
}
