// Stand-in for Unity's UnityEngine.RectTransform and RectTransformUtility: anchors, pivot and size within the parent's
// rect; a screen-space root canvas spans the screen, so screen-space UI world coordinates are screen pixels.
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f), m_AnchoredPosition;
        [SerializeField] private float m_PositionZ;

        public Vector2 anchorMin { get => m_AnchorMin; set => Change(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Change(() => m_AnchorMax = value); }
        public Vector2 pivot { get => ScreenCanvas() != null ? new Vector2(0.5f, 0.5f) : m_Pivot; set => Change(() => m_Pivot = value); }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

        public Vector2 sizeDelta
        {
            get { var c = ScreenCanvas(); return c != null ? ScreenSize(c) : m_SizeDelta; }
            set => Change(() => m_SizeDelta = value);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                Change(() => { m_SizeDelta -= offset; m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot); });
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                Change(() => { m_SizeDelta += offset; m_AnchoredPosition += Vector2.Scale(offset, m_Pivot); });
            }
        }

        // size = parent size * (anchorMax - anchorMin) + sizeDelta, placed around the pivot.
        public Rect rect
        {
            get
            {
                Canvas c = ScreenCanvas();
                Vector2 size = c != null ? ScreenSize(c) : Vector2.Scale(ParentRect().size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        private Rect ParentRect() => parent is RectTransform p ? p.rect : default;

        // Where the pivot sits in the parent's space when anchoredPosition is zero.
        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            return p.min + Vector2.Scale(p.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
        }

        public override Vector3 localPosition
        {
            get
            {
                Canvas c = ScreenCanvas();
                if (c == null) { Vector2 p = AnchorReference() + m_AnchoredPosition; return new Vector3(p.x, p.y, m_PositionZ); }
                CanvasPose(c, out Vector3 pos, out _, out _);
                return pos;
            }
            set
            {
                if (ScreenCanvas() != null) return; // driven by the canvas
                m_AnchoredPosition = (Vector2)value - AnchorReference();
                m_PositionZ = value.z;
            }
        }

        public override Quaternion localRotation
        {
            get
            {
                Canvas c = ScreenCanvas();
                if (c == null) return base.localRotation;
                CanvasPose(c, out _, out Quaternion rot, out _);
                return rot;
            }
            set { if (ScreenCanvas() == null) base.localRotation = value; }
        }

        public override Vector3 localScale
        {
            get
            {
                Canvas c = ScreenCanvas();
                if (c == null) return base.localScale;
                CanvasPose(c, out _, out _, out float s);
                return new Vector3(s, s, s);
            }
            set { if (ScreenCanvas() == null) base.localScale = value; }
        }

        // The canvas on this object when it is a screen-space root canvas, whose (unparented) transform the canvas drives.
        private Canvas ScreenCanvas()
        {
            var c = gameObject == null ? null : GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas ? c : null;
        }

        private static Vector2 ScreenSize(Canvas c) => new Vector2(Screen.width, Screen.height) / c.scaleFactor;

        // Overlay (or no camera): centred on the screen, a unit being scaleFactor pixels.
        // Screen space - camera: planeDistance in front of the camera, filling its view.
        private static void CanvasPose(Canvas c, out Vector3 position, out Quaternion rotation, out float scale)
        {
            Camera cam = c.renderMode == RenderMode.ScreenSpaceCamera ? c.worldCamera : null;
            position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rotation = Quaternion.identity;
            scale = c.scaleFactor;
            if (cam == null) return;
            float d = c.planeDistance;
            rotation = cam.transform.rotation;
            position = cam.transform.position + rotation * new Vector3(0f, 0f, d);
            scale *= (cam.orthographic ? 2f * cam.orthographicSize : 2f * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad)) / Mathf.Max(1, Screen.height);
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one shorter than four, throws here; Unity logs an error and returns
            // without filling it.
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // Layout groups place children from the parent's left or top edge (Unity's SetInsetAndSizeFromParentEdge).
        internal void SetInsetAndSizeFromParentEdge(int axis, float inset, float size) => Change(() =>
        {
            bool end = axis == 1; // the top edge
            m_AnchorMin[axis] = m_AnchorMax[axis] = end ? 1 : 0;
            m_SizeDelta[axis] = size;
            m_AnchoredPosition[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
        });

        // Applies a change; when the rect's size changed, sends OnRectTransformDimensionsChange as Unity does.
        private void Change(Action apply)
        {
            Vector2 before = rect.size;
            apply();
            if (rect.size != before) DimensionsChanged();
        }

        private bool Live => Application.isPlaying && gameObject.activeInHierarchy;

        // To this rect's UI behaviours, and those of the children stretched with it.
        internal void DimensionsChanged()
        {
            if (!Live) return;
            foreach (var b in GetComponents<UIBehaviour>()) b.SendDimensionsChange();
            for (int i = 0; i < childCount; i++)
                if (GetChild(i) is RectTransform c && (c.m_AnchorMin.x != c.m_AnchorMax.x || c.m_AnchorMin.y != c.m_AnchorMax.y)) c.DimensionsChanged();
        }

        // Unity's OnTransformParentChanged / OnTransformChildrenChanged messages to the UI behaviours.
        internal override void OnParentChanged() { if (Live) foreach (var b in GetComponents<UIBehaviour>()) b.SendParentChanged(); }
        /// <summary>
        /// Only LayoutGroups get the children-changed call and only UIBehaviours the parent-changed
        /// one; Unity sends OnTransformChildrenChanged and OnTransformParentChanged to every script
        /// on the object that defines them.
        /// </summary>
        internal override void OnChildrenChanged() { if (Live) foreach (var g in GetComponents<LayoutGroup>()) g.SendChildrenChanged(); }
    }

    public static class RectTransformUtility
    {
        // Intersects the camera's ray (with no camera, a ray along +z from the screen point) with the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.back;
            float vdot = Vector3.Dot(ray.direction, normal);
            if (Mathf.Approximately(vdot, 0f)) return false;
            float enter = Vector3.Dot(rect.position - ray.origin, normal) / vdot;
            if (enter <= 0f) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }
}
