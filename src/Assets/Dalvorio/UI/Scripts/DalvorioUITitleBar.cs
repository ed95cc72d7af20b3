/*
 * Title bar of a draggable window that sets the title text and ignores drags begun on its back or
 * close button. OnBeginDrag decides once per drag whether the drag counts. OnDrag and OnEndDrag
 * pass to the base window drag only when it does.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DalvorioUITitleBar : DalvorioUIDraggableWindow, IBeginDragHandler
{
    public Text m_titleText;
    public RectTransform m_backButton;
    public RectTransform m_closeButton;

    private bool m_validDrag;

    public void SetTitle(string title)
    {
        m_titleText.text = title;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_validDrag = !DragStartedOnButton(eventData, m_backButton) && !DragStartedOnButton(eventData, m_closeButton);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (!m_validDrag)
        {
            return;
        }

        base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!m_validDrag)
        {
            return;
        }

        base.OnEndDrag(eventData);
    }

    private bool DragStartedOnButton(PointerEventData eventData, RectTransform button)
    {
        if (null == button)
        {
            return false;
        }

        // Uses the press position, where the drag began, not the current pointer position.
        return RectTransformUtility.RectangleContainsScreenPoint(button, eventData.pressPosition, eventData.pressEventCamera);
    }
}
