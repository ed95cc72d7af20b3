/*
 * Lays out a label and a content rect side by side. The label gets a width shared by every group
 * under m_labelGroupParent that has the same m_labelGroupIndex. During horizontal layout, each
 * group compares its label's preferred width with the width its peers have pushed to it. A wider
 * label pushes its own width to all peers through SetWidth, which marks each peer for rebuild so
 * the label columns line up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUILabelLayoutGroup : DalvorioUILayoutGroup
{
    public Transform m_labelGroupParent;
    public int m_labelGroupIndex;

    public RectOffset m_padding;
    public float m_spacing = 10f;

    public RectTransform m_label;
    public RectTransform m_content;

    private bool m_initialized;
    private float m_maxWidth;
    private List<DalvorioUILabelLayoutGroup> m_otherGroups;

    private void Initialize()
    {
        if (m_initialized)
        {
            return;
        }

        m_initialized = true;

        m_otherGroups = new List<DalvorioUILabelLayoutGroup>();
        // Passing true also counts inactive groups as peers.
        var labelLayoutGroups = m_labelGroupParent.GetComponentsInChildren<DalvorioUILabelLayoutGroup>(true);
        for (int i = 0, count = labelLayoutGroups.Length; i < count; i++)
        {
            if (labelLayoutGroups[i].m_labelGroupIndex == m_labelGroupIndex && labelLayoutGroups[i] != this)
            {
                m_otherGroups.Add(labelLayoutGroups[i]);
            }
        }
    }

    private float GetLabelWidth()
    {
        var preferredWidth = LayoutUtility.GetPreferredWidth(m_label);
        // For example, if peers pushed 120, a label wanting 90 gets 120. A label wanting 150 sets
        // every peer to 150 and uses 150 itself.
        if (preferredWidth <= m_maxWidth)
        {
            return m_maxWidth;
        }

        for (int i = 0, count = m_otherGroups.Count; i < count; i++)
        {
            m_otherGroups[i].SetWidth(preferredWidth);
        }

        return preferredWidth;
    }

    public void SetWidth(float width)
    {
        m_maxWidth = width;
        SetDirty();
    }

    public override void SetLayoutHorizontal()
    {
        Initialize();

        var width = rectTransform.rect.width;
        var labelWidth = GetLabelWidth();

        m_label.offsetMin = new Vector2(m_padding.left, m_padding.bottom);
        // If the anchors stretch across the group, width 500, left padding 10 and label width 120
        // give -370, which puts the label's right edge at 130. With spacing 10, the content then
        // starts at 140.
        m_label.offsetMax = new Vector2(-(width - m_padding.left - labelWidth), -m_padding.top);

        m_content.offsetMin = new Vector2(m_padding.left + labelWidth + m_spacing, m_padding.bottom);
        m_content.offsetMax = new Vector2(-m_padding.right, -m_padding.top);
    }

    public override void SetLayoutVertical()
    {
        // Nothing
    }
}
