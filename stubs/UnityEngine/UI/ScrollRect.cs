// Stand-in for Unity's UnityEngine.UI.ScrollRect (clamped movement): the content moves under drags and scroll
// wheel within the viewport, normalized positions as Unity computes them, the vertical scrollbar's value and size kept in step.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public float scrollSensitivity = 1f;
        /// <summary>
        /// Unity's ScrollRect also has a horizontal scrollbar and listens to both scrollbars'
        /// onValueChanged, so dragging a bar moves the content; here the vertical bar is only
        /// written to and never read.
        /// </summary>
        public Scrollbar verticalScrollbar;

        private Vector2 m_PointerStartLocalCursor, m_ContentStartPosition;
        private bool m_Dragging;
        private Bounds m_ContentBounds, m_ViewBounds;

        protected RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        /// <summary>
        /// Unity's OnDisable also zeroes the velocity, drops its scrollbar listeners and layout
        /// tracking and marks the layout for rebuild; this stub only ends a drag in progress.
        /// </summary>
        protected override void OnDisable() { m_Dragging = false; base.OnDisable(); }

        // No inertia here: nothing moves on its own.
        public void StopMovement() { }

        // 1 is the top, 0 the bottom.
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            if (hidden <= 0.0001f) return axis; // content that fits: at the top (Unity divides 0 by 0 here)
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentMin = m_ViewBounds.min[axis] - value * hidden;
            Vector3 local = content.localPosition;
            float newLocal = local[axis] + contentMin - m_ContentBounds.min[axis];
            if (Mathf.Abs(local[axis] - newLocal) > 0.01f)
            {
                local[axis] = newLocal;
                content.localPosition = local;
                UpdateScrollbar();
            }
        }

        /// <summary>
        /// Unity zeroes the scroll velocity here on a left press; this stub keeps no velocity, so
        /// the body is empty.
        /// </summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            UpdateBounds();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor)) return;
            UpdateBounds();
            Vector2 position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            position += CalculateOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1; // down is positive for scroll events, up in the UI
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            Vector2 position = content.anchoredPosition + delta * scrollSensitivity;
            position += CalculateOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position != content.anchoredPosition) { content.anchoredPosition = position; UpdateScrollbar(); }
        }

        /// <summary>
        /// Unity's LateUpdate also applies inertia or elasticity and raises onValueChanged when
        /// bounds or position change; this stub has no such event and only refreshes the scrollbar
        /// each frame.
        /// </summary>
        protected virtual void LateUpdate() => UpdateScrollbar();

        private void UpdateScrollbar()
        {
            if (verticalScrollbar == null || content == null) return;
            UpdateBounds();
            verticalScrollbar.size = m_ContentBounds.size.y > 0 ? Mathf.Clamp01(m_ViewBounds.size.y / m_ContentBounds.size.y) : 1;
            verticalScrollbar.value = verticalNormalizedPosition;
        }

        // The view's rect and the content's corners in the view's space; content smaller than the view is
        // treated as view-sized around its pivot, as Unity does.
        protected void UpdateBounds()
        {
            Rect v = viewRect.rect;
            m_ViewBounds = new Bounds(v.center, v.size);
            if (content == null) { m_ContentBounds = default; return; }
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            foreach (var c in corners) { Vector3 p = viewRect.InverseTransformPoint(c); min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            Vector3 size = max - min, center = (min + max) * 0.5f;
            Vector2 pivot = content.pivot;
            for (int a = 0; a < 2; a++)
            {
                float excess = m_ViewBounds.size[a] - size[a];
                if (excess > 0) { center[a] -= excess * (pivot[a] - 0.5f); size[a] = m_ViewBounds.size[a]; }
            }
            m_ContentBounds = new Bounds(center, size);
        }

        // How far the content must move back to stay within the view after moving by delta.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            for (int a = 0; a < 2; a++)
            {
                if (!(a == 0 ? horizontal : vertical)) continue;
                float minOffset = m_ViewBounds.min[a] - (m_ContentBounds.min[a] + delta[a]), maxOffset = m_ViewBounds.max[a] - (m_ContentBounds.max[a] + delta[a]);
                if (maxOffset > 0.001f) offset[a] = maxOffset; else if (minOffset < -0.001f) offset[a] = minOffset;
            }
            return offset;
        }
    }
}
