/*
 * Provides a base component for scene objects. In Awake it registers itself with the scene manager
 * singleton, on each enable or disable it reports its new active state so the manager's counters
 * stay current, and on destroy it unregisters. The tracked criteria an element belongs to are kept
 * in a list sorted by criteria InstanceId, so lookups and removals use binary search. The nested
 * Highlighter tints the renderers of an element's direct children and restores their shared
 * materials later. The element's m_highlighter field records the one highlighter that currently
 * owns its tint, and that highlighter uses priority to decide whether it may take the element
 * over.
 */
using System.Collections.Generic;
using Dalvorio;
using UnityEngine;

public abstract class DalvorioSceneElement : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////////
    // static properties and methods
    ///////////////////////////////////////////////////////////////////////////

    public class SceneElementComparer : IComparer<DalvorioSceneElement>
    {
        /// <summary>
        /// Orders elements by Unity instance ID. The manager's sorted element lists depend on this
        /// for BinarySearch, so both arguments must be non-null.
        /// </summary>
        public int Compare(DalvorioSceneElement object1, DalvorioSceneElement object2)
        {
            return object1.GetInstanceID().CompareTo(object2.GetInstanceID());
        }
    }

    /// <summary>
    /// One shared comparer is used so that no comparer is allocated for each search.
    /// </summary>
    static private SceneElementComparer s_comparer = new SceneElementComparer();
    static public SceneElementComparer Comparer
    {
        get
        {
            return s_comparer;
        }
    }


    ///////////////////////////////////////////////////////////////////////////
    // instance properties and methods
    ///////////////////////////////////////////////////////////////////////////

    private IDalvorioElementInfo m_elementInfo;
    /// <summary>
    /// The IDalvorioElementInfo found on the same GameObject is cached after the first successful
    /// lookup. A null result is not cached, so GetComponent runs again on the next access.
    /// </summary>
    public IDalvorioElementInfo ElementInfo
    {
        get
        {
            if (m_elementInfo == null)
            {
                m_elementInfo = GetComponent<IDalvorioElementInfo>();
            }
            return m_elementInfo;
        }
    }

    /// <summary>
    /// Must stay sorted ascending by TrackedCriteria.InstanceId, because add and remove use
    /// BinarySearch. Only the methods below and the manager's index-based removal should change it.
    /// </summary>
    private List<DalvorioSceneManager.TrackedCriteria> m_trackedCriteria = new List<DalvorioSceneManager.TrackedCriteria>();
    public List<DalvorioSceneManager.TrackedCriteria> TrackedCriteria
    {
        get
        {
            return m_trackedCriteria;
        }
    }

    /// <summary>
    /// Does nothing when Instance finds no manager in the scene.
    /// </summary>
    public void RegisterWithSceneManager()
    {
        DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
        if (null == sceneManager)
        {
            return;
        }
        sceneManager.RegisterElement(this);
    }

    public bool AddTrackedCriteria(DalvorioSceneManager.TrackedCriteria trackedCriteria)
    {
        // When the item is absent, BinarySearch returns the bitwise complement of the insertion
        // point. For IDs [2, 5], adding 4 returns ~1 (that is, -2), and ~index puts it at position
        // 1. A criteria already present returns false and is not inserted again.
        int index = m_trackedCriteria.BinarySearch(trackedCriteria, DalvorioSceneManager.TrackedCriteria.Comparer);
        if (index >= 0)
        {
            return false;
        }
        m_trackedCriteria.Insert(~index, trackedCriteria);
        return true;
    }

    public bool RemoveTrackedCriteria(DalvorioSceneManager.TrackedCriteria trackedCriteria)
    {
        int index = m_trackedCriteria.BinarySearch(trackedCriteria, DalvorioSceneManager.TrackedCriteria.Comparer);
        if (index < 0)
        {
            return false;
        }
        m_trackedCriteria.RemoveAt(index);
        return true;
    }

    /// <summary>
    /// The index refers to the current sorted order. The manager calls this while walking the list
    /// backwards, so earlier indices don't shift under it.
    /// </summary>
    public void RemoveTrackedCriteriaAt(int index)
    {
        m_trackedCriteria.RemoveAt(index);
    }

    ///////////////////////////////////////////////////////////////////////////
    // manage active state
    ///////////////////////////////////////////////////////////////////////////

    private bool m_isActive;
    /// <summary>
    /// Set true in OnEnable and false in OnDisable, before the manager is told, so the manager
    /// reads the new value.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return m_isActive;
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // manage highlight state
    ///////////////////////////////////////////////////////////////////////////

    public class Highlighter
    {
        /// <summary>
        /// One highlighted element. m_renderers and m_originalMaterials are parallel lists: entry i
        /// of m_originalMaterials is the shared material renderer i had before tinting.
        /// </summary>
        private class Highlight
        {
            public DalvorioSceneElement m_sceneElement;
            public List<Renderer> m_renderers = new List<Renderer>();
            public List<Material> m_originalMaterials = new List<Material>();

            public Highlight()
            {
            }

            /// <summary>
            /// Drops every reference so that a pooled instance doesn't keep the element or its
            /// materials alive.
            /// </summary>
            public void Reset()
            {
                this.m_sceneElement = null;
                this.m_renderers.Clear();
                this.m_originalMaterials.Clear();
            }

            /// <summary>
            /// Returns false without touching anything when no direct child has a Renderer. The
            /// shared materials are saved before renderer.material is read, because that read makes
            /// Unity replace sharedMaterial with a per-renderer copy. Only that copy is recolored,
            /// not the shared asset.
            /// </summary>
            public bool SetHighlight(DalvorioSceneElement element, Color color)
            {
                if (!this.FillRenderers(element))
                {
                    return false;
                }
                this.FillOriginalMaterials();
                for (int i = 0, c = this.m_renderers.Count; i < c; ++i)
                {
                    Renderer renderer = this.m_renderers[i];
                    renderer.material.color = color;
                }
                this.m_sceneElement = element;
                return true;
            }

            /// <summary>
            /// Destroys the per-renderer material copy made in SetHighlight and puts back the
            /// shared material saved at the same index. Renderers already destroyed compare equal
            /// to null under Unity's overload and are skipped.
            /// </summary>
            public void ClearHighlight()
            {
                for (int i = 0, c = this.m_renderers.Count; i < c; ++i)
                {
                    Renderer renderer = this.m_renderers[i];
                    if (null == renderer)
                    {
                        continue;
                    }
                    if (null != renderer.material)
                    {
                        Destroy(renderer.material);
                    }
                    renderer.sharedMaterial = this.m_originalMaterials[i];
                }
                this.Reset();
            }

            /// <summary>
            /// Looks only at direct children, not at the element's own Renderer or at deeper
            /// descendants. Returns whether at least one renderer was found.
            /// </summary>
            private bool FillRenderers(DalvorioSceneElement element)
            {
                this.m_renderers.Clear();
                bool found = false;
                Transform elementTransform = element.transform;
                for (int i = 0, c = elementTransform.childCount; i < c; ++i)
                {
                    Renderer childRenderer = elementTransform.GetChild(i).GetComponent<Renderer>();
                    if (null != childRenderer)
                    {
                        this.m_renderers.Add(childRenderer);
                        found = true;
                    }
                }
                return found;
            }

            private void FillOriginalMaterials()
            {
                this.m_originalMaterials.Clear();
                for (int i = 0, c = this.m_renderers.Count; i < c; ++i)
                {
                    this.m_originalMaterials.Add(this.m_renderers[i].sharedMaterial);
                }
            }
        }

        /// <summary>
        /// Sorts highlights by their element's instance ID, so m_sceneElement must be set before
        /// any comparison.
        /// </summary>
        private class HighlightComparer : IComparer<Highlight>
        {
            public int Compare(Highlight highlight1, Highlight highlight2)
            {
                return highlight1.m_sceneElement.GetInstanceID().CompareTo(highlight2.m_sceneElement.GetInstanceID());
            }
        }

        private static HighlightComparer s_highlightComparer = new HighlightComparer();

        /// <summary>
        /// At most this many spare Highlight instances are kept; instances recycled beyond it are
        /// left for the garbage collector.
        /// </summary>
        private const int POOL_SIZE = 100;

        /// <summary>
        /// A higher value wins. An element already held by a highlighter of equal or higher
        /// priority can't be taken over.
        /// </summary>
        private int m_priority;
        /// <summary>
        /// Active highlights, kept sorted by element instance ID so they can be found by element.
        /// </summary>
        private List<Highlight> m_highlights = new List<Highlight>();
        private List<Highlight> m_listPool = new List<Highlight>();
        /// <summary>
        /// Reusable search key, so removal by element doesn't allocate a new Highlight.
        /// </summary>
        private Highlight m_searchDummy = new Highlight();

        public Highlighter(int priority)
        {
            this.m_priority = priority;
        }

        public int Priority
        {
            get
            {
                return this.m_priority;
            }
            set
            {
                this.m_priority = value;
            }
        }

        /// <summary>
        /// Example: an element tinted by a priority-2 highlighter. Calling this on a priority-5
        /// highlighter clears the old tint and applies the new one. Calling it on another
        /// priority-2 highlighter returns false and leaves the element unchanged. Calling it again
        /// on the same highlighter returns true but does not apply the new color.
        /// </summary>
        public bool SetHighlight(DalvorioSceneElement element, Color color)
        {
            if (null != element.m_highlighter)
            {
                if (this == element.m_highlighter)
                {
                    return true;
                }

                if (element.m_highlighter.Priority >= this.m_priority)
                {
                    return false;
                }

                element.m_highlighter.ClearHighlight(element);
                element.m_highlighter = null;
            }

            // When the element has no child renderers, the instance goes back to the pool. The
            // previous highlighter has already been cleared by this point.
            Highlight highlight = this.GetHighlightInstance();
            if (!highlight.SetHighlight(element, color))
            {
                this.RecycleHighlightInstance(highlight);
                return false;
            }

            this.AddHighlightToActiveList(highlight);
            element.m_highlighter = this;
            return true;
        }

        /// <summary>
        /// Returns false when this highlighter isn't holding the element. In that case another
        /// highlighter's tint is left alone.
        /// </summary>
        public bool ClearHighlight(DalvorioSceneElement element)
        {
            Highlight highlight = this.RemoveHighlightFromActiveList(element);
            if (null == highlight)
            {
                return false;
            }

            element.m_highlighter = null;
            highlight.ClearHighlight();
            this.RecycleHighlightInstance(highlight);

            return true;
        }

        public void ClearAllHighlights()
        {
            // Walks backwards and clears the list once at the end, rather than removing each entry
            // as it goes.
            for (int i = this.m_highlights.Count - 1; i >= 0; --i)
            {
                Highlight highlight = this.m_highlights[i];
                highlight.m_sceneElement.m_highlighter = null;
                highlight.ClearHighlight();
                this.RecycleHighlightInstance(highlight);
            }
            this.m_highlights.Clear();
        }

        /// <summary>
        /// Reset runs even when the pool is full, so a dropped instance holds no references either.
        /// </summary>
        private bool RecycleHighlightInstance(Highlight highlight)
        {
            highlight.Reset();
            if (this.m_listPool.Count >= POOL_SIZE)
            {
                return false;
            }
            this.m_listPool.Add(highlight);
            return true;
        }

        private Highlight GetHighlightInstance()
        {
            if (this.m_listPool.Count > 0)
            {
                int index = this.m_listPool.Count - 1;
                Highlight highlight = this.m_listPool[index];
                this.m_listPool.RemoveAt(index);
                return highlight;
            }
            return new Highlight();
        }

        /// <summary>
        /// Returns false when the element is already in the list. SetHighlight ignores this result.
        /// </summary>
        private bool AddHighlightToActiveList(Highlight highlight)
        {
            int index = this.m_highlights.BinarySearch(highlight, s_highlightComparer);
            if (index >= 0)
            {
                return false;
            }
            this.m_highlights.Insert(~index, highlight);
            return true;
        }

        private Highlight RemoveHighlightFromActiveList(DalvorioSceneElement element)
        {
            this.m_searchDummy.m_sceneElement = element;
            int index = this.m_highlights.BinarySearch(this.m_searchDummy, s_highlightComparer);
            if (index < 0)
            {
                return null;
            }
            Highlight highlight = this.m_highlights[index];
            this.m_highlights.RemoveAt(index);
            return highlight;
        }
    }


    /// <summary>
    /// The highlighter that owns this element's tint, or null. Only Highlighter methods assign it.
    /// </summary>
    private Highlighter m_highlighter;
    public bool IsHighlighted
    {
        get
        {
            return (null != this.m_highlighter);
        }
    }


    ///////////////////////////////////////////////////////////////////////////
    // messages called by Unity
    ///////////////////////////////////////////////////////////////////////////

    protected virtual void Awake()
    {
        // If this runs before the manager's own Awake, Instance still finds the manager by tag.
        // The manager's later scene scan registers the element again, which is harmless because
        // level lists and criteria both skip duplicates.
        this.RegisterWithSceneManager();
    }

    protected virtual void OnEnable()
    {
        // The manager adds or subtracts one per report, so enable and disable reports must
        // alternate for each element to keep its counters correct.
        this.m_isActive = true;
        DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
        if (null != sceneManager)
        {
            sceneManager.OnElementActiveStateChanged(this);
        }
    }

    protected virtual void OnDisable()
    {
        this.m_isActive = false;
        DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
        if (null != sceneManager)
        {
            sceneManager.OnElementActiveStateChanged(this);
        }
    }

    /// <summary>
    /// Unregisters first, then restores the original materials if the element is still tinted.
    /// </summary>
    protected virtual void OnDestroy()
    {
        DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
        if (null != sceneManager)
        {
            sceneManager.UnregisterElement(this);
        }
        if (null != this.m_highlighter)
        {
            this.m_highlighter.ClearHighlight(this);
        }
    }
}
