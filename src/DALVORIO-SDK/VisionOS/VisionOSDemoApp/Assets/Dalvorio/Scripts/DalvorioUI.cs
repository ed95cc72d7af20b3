using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds the selected scene element of the DALVORIO UI, highlights it and
/// notifies listeners when the selection changes.
/// </summary>
public class DalvorioUI : MonoBehaviour
{
    private const int DEFAULT_HIGHLIGHTER_PRIORITY = 100;

    [Serializable]
    public class SelectionChangedEvent : UnityEvent<DalvorioSceneElement, DalvorioSceneElement> { };

    private DalvorioSceneElement m_selectedElement;
    private DalvorioSceneElement.Highlighter m_highlighter;

    public bool m_highlightSelection = true;
    public Color m_primaryHighlightColor = Color.magenta;

    private SelectionChangedEvent m_onSelectionChanged = new SelectionChangedEvent();

    public DalvorioSceneElement SelectedElement
    {
        get { return m_selectedElement; }
        set { SetSelectedElement(value); }
    }

    public SelectionChangedEvent OnSelectionChanged
    {
        get { return m_onSelectionChanged; }
    }

    /// <summary>
    /// Gets the highlighter priority.
    /// Override in a child class to use a higher priority number
    /// than the one in the base class.
    /// </summary>
    /// <returns>Highlighter priority.</returns>
    protected virtual int GetHighlighterPriority()
    {
        return DEFAULT_HIGHLIGHTER_PRIORITY;
    }

    protected virtual void Awake()
    {
        // The virtual priority is read here so subclass overrides apply. This must run before any
        // selection is set while highlighting is on.
        m_highlighter = new DalvorioSceneElement.Highlighter(GetHighlighterPriority());
    }

    protected virtual void SetSelectedElement(DalvorioSceneElement element)
    {
        // The old highlight is cleared before the new one is set, so reselecting the same element
        // leaves it highlighted.
        var oldSelection = m_selectedElement;
        m_selectedElement = element;

        // Highlight the new element
        if (m_highlightSelection)
        {
            if (null != oldSelection)
            {
                m_highlighter.ClearHighlight(oldSelection);
            }

            if (null != element)
            {
                m_highlighter.SetHighlight(element, m_primaryHighlightColor);
            }
        }

        // Fires on every set, including reselecting the same element or with highlighting off;
        // arguments are (old, new).
        m_onSelectionChanged.Invoke(oldSelection, element);
    }
}
