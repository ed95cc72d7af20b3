/*
 * Reports a preferred height to Unity's layout system equal to the tallest preferred height among
 * the ILayoutElement components found on m_uiObjects, plus m_padding. Every width and minimum
 * value is zero. The element list is gathered on the first read of preferredHeight and kept after
 * that, so later changes to m_uiObjects are not seen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUIHeightFitter : MonoBehaviour, ILayoutElement
{
    public List<RectTransform> m_uiObjects;
    public float m_padding;

    private List<ILayoutElement> m_layoutElements;

    public void CalculateLayoutInputHorizontal() { }
    public void CalculateLayoutInputVertical() { }
    /// <summary>
    /// -1 leaves flexible height and flexible width unset for the layout system.
    /// </summary>
    public float flexibleHeight { get { return -1; } }
    public float flexibleWidth { get { return -1; } }
    public int layoutPriority { get { return 0; } }
    public float minHeight { get { return 0; } }
    public float minWidth { get { return 0; } }

    public float preferredHeight
    {
        get
        {
            if (null == m_layoutElements)
            {
                InitializeLayoutElements();
            }

            // Starting at 0 means an empty list yields just m_padding. For example, heights 40 and
            // 60 with padding 8 give 68.
            var max = 0f;
            for (int i = 0, count = m_layoutElements.Count; i < count; i++)
            {
                var elem = m_layoutElements[i];
                if (elem.preferredHeight > max)
                {
                    max = elem.preferredHeight;
                }
            }
            return max + m_padding;
        }
    }

    public float preferredWidth { get { return 0; } }

    private void InitializeLayoutElements()
    {
        m_layoutElements = new List<ILayoutElement>();
        for (int i = 0, count = m_uiObjects.Count; i < count; i++)
        {
            var layoutElem = m_uiObjects[i].GetComponent<ILayoutElement>();
            if (null != layoutElem)
            {
                m_layoutElements.Add(layoutElem);
            }
        }
    }
}
