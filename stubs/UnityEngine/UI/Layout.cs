// Stand-in for Unity's UnityEngine.UI layout system: ILayoutElement/ILayoutController/ILayoutGroup/ILayoutSelfController/
// ILayoutIgnorer, LayoutElement, LayoutGroup, GridLayoutGroup (upper-left, rows first), LayoutUtility and LayoutRebuilder.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal(); void CalculateLayoutInputVertical();
        float minWidth { get; } float preferredWidth { get; }
        float minHeight { get; } float preferredHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => Set(ref m_IgnoreLayout, value); }
        public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }
        public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }
        public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
        public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }
        public virtual int layoutPriority { get => m_LayoutPriority; set => Set(ref m_LayoutPriority, value); }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        private void Set<T>(ref T field, T value) { if (!Equals(field, value)) { field = value; SetDirty(); } }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        protected override void OnTransformParentChanged() => SetDirty();
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding => m_Padding;

        protected RectTransform rectTransform => transform as RectTransform;
        [field: NonSerialized] protected List<RectTransform> rectChildren { get; } = new List<RectTransform>();
        private Vector2 m_TotalMin, m_TotalPreferred;

        // Collects the active children that don't ignore layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform rect) || !rect.gameObject.activeInHierarchy) continue;
                var ignorers = rect.GetComponents<ILayoutIgnorer>();
                if (ignorers.Length == 0 || Array.Exists(ignorers, x => !x.ignoreLayout)) rectChildren.Add(rect);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth => m_TotalMin.x;
        public virtual float preferredWidth => m_TotalPreferred.x;
        public virtual float minHeight => m_TotalMin.y;
        public virtual float preferredHeight => m_TotalPreferred.y;
        public virtual int layoutPriority => 0;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, int axis)
        {
            m_TotalMin[axis] = totalMin; m_TotalPreferred[axis] = totalPreferred;
        }

        protected void SetProperty<T>(ref T field, T value) { if (!Equals(field, value)) { field = value; SetDirty(); } }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            var p = transform.parent;
            if (p == null || p.GetComponent<ILayoutGroup>() == null) SetDirty();
        }
        protected virtual void OnTransformChildrenChanged() => SetDirty();
        internal void SendChildrenChanged() => OnTransformChildrenChanged();
        /// <summary>
        /// Unity's LayoutGroup.SetDirty does not mark at once while a layout rebuild is running; it
        /// defers the mark to a later frame. This stub always marks at once. So a root that is not
        /// already queued is added during RunPending's loop and rebuilt in that same pass.
        /// </summary>
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100, 100), m_Spacing;

        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        /// <summary>
        /// Read-only here, unlike Unity's spacing, which has a setter that marks the layout dirty.
        /// The value stays at the serialized one, which is zero unless set.
        /// </summary>
        public Vector2 spacing => m_Spacing;

        // Columns as many as fit the width (flexible constraint).
        private int Columns(float width) => Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
            SetLayoutInputForAxis(padding.horizontal + cellSize.x, padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x, 0);
        }

        // The height of the rows the children need at the current width.
        public override void CalculateLayoutInputVertical()
        {
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)Columns(rectTransform.rect.width));
            float minSpace = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, 1);
        }

        // Horizontal pass: cell sizes; vertical pass: positions, row by row from the upper left.
        public override void SetLayoutHorizontal()
        {
            foreach (var rect in rectChildren) { rect.anchorMin = rect.anchorMax = Vector2.up; rect.sizeDelta = cellSize; }
        }

        public override void SetLayoutVertical()
        {
            int columns = cellSize.x + spacing.x <= 0 ? int.MaxValue : Columns(rectTransform.rect.width);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                rectChildren[i].SetInsetAndSizeFromParentEdge(0, padding.left + (cellSize.x + spacing.x) * (i % columns), cellSize.x);
                rectChildren[i].SetInsetAndSizeFromParentEdge(1, padding.top + (cellSize.y + spacing.y) * (i / columns), cellSize.y);
            }
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0));

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
            => GetLayoutProperty(rect, property, defaultValue, out _);

        // Over the object's enabled layout elements, skipping negative values: the highest priority wins, ties take the largest.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var e in LayoutRebuilder.Enabled<ILayoutElement>(rect))
            {
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; source = e; }
                else if (prop > min) { min = prop; source = e; }
            }
            return min;
        }
    }

    public class LayoutRebuilder
    {
        private static readonly List<RectTransform> s_Queue = new List<RectTransform>();
        private static bool s_Rebuilding;

        // Queues the topmost enabled layout group above rect (or rect itself if it has an enabled layout controller).
        // As in Unity, a root already queued is not queued again until the queue has been rebuilt; one marked while the
        // queue is being rebuilt is rebuilt in the same pass.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            RectTransform root = rect;
            for (var p = rect.parent as RectTransform; p != null && Enabled<ILayoutGroup>(p).Length > 0; p = p.parent as RectTransform) root = p;
            if ((root != rect || Enabled<ILayoutController>(rect).Length > 0) && !s_Queue.Contains(root)) s_Queue.Add(root);
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            bool was = s_Rebuilding;
            s_Rebuilding = true;
            try
            {
                Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
                Control(layoutRoot, c => c.SetLayoutHorizontal());
                Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
                Control(layoutRoot, c => c.SetLayoutVertical());
            }
            finally { s_Rebuilding = was; }
        }

        // Canvas.ForceUpdateCanvases: the queued rebuilds, parents before children.
        internal static void RunPending()
        {
            if (s_Rebuilding) return;
            s_Queue.RemoveAll(r => r == null);
            s_Queue.Sort((a, b) => Depth(a).CompareTo(Depth(b)));
            for (int i = 0; i < s_Queue.Count; i++) ForceRebuildLayoutImmediate(s_Queue[i]);
            s_Queue.Clear();
        }

        private static int Depth(Transform t) { int d = 0; for (t = t.parent; t != null; t = t.parent) d++; return d; }

        internal static T[] Enabled<T>(Component rect) => Array.FindAll(rect.GetComponents<T>(), c => !(c is Behaviour b) || b.isActiveAndEnabled);

        // Bottom up: children's layout inputs before their parent's.
        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null) return;
            var elements = Enabled<ILayoutElement>(rect);
            if (elements.Length == 0 && rect.GetComponent<ILayoutGroup>() == null) return;
            for (int i = 0; i < rect.childCount; i++) Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (var e in elements) action(e);
        }

        // Top down: self controllers, then the others, then the children.
        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null) return;
            var controllers = Enabled<ILayoutController>(rect);
            if (controllers.Length == 0) return;
            foreach (var c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (var c in controllers) if (!(c is ILayoutSelfController)) action(c);
            for (int i = 0; i < rect.childCount; i++) Control(rect.GetChild(i) as RectTransform, action);
        }
    }
}
