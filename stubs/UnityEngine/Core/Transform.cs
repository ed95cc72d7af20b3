// Stand-in for Unity's UnityEngine.Transform (see README): parent chain and local/world pose. Every world-space
// computation goes through the virtual localPosition/localRotation/localScale, which RectTransform may override.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public virtual Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public virtual Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        // Hooks for subclasses (RectTransform): called after this transform's parent, or the list of its children, changed.
        internal virtual void OnParentChanged() { }
        internal virtual void OnChildrenChanged() { }

        Vector3 ToParent(Vector3 p) => localPosition + localRotation * Vector3.Scale(localScale, p);
        Vector3 FromParent(Vector3 p)
        {
            var s = localScale;
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 position)
        {
            for (var t = this; t != null; t = t.m_Parent) position = t.ToParent(position);
            return position;
        }
        public Vector3 InverseTransformPoint(Vector3 position) => FromParent(m_Parent == null ? position : m_Parent.InverseTransformPoint(position));

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get
            {
                var r = localRotation;
                for (var t = m_Parent; t != null; t = t.m_Parent) r = t.localRotation * r;
                return r;
            }
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        /// <summary>
        /// Multiplies the local scales component by component up the parent chain and ignores
        /// rotation, whereas Unity takes the scale from the world matrix with the world rotation
        /// removed: a child turned 90 degrees about Z under a parent scaled (2, 1, 1) reads (2, 1,
        /// 1) here and (1, 2, 1) in Unity.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = localScale;
                for (var t = m_Parent; t != null; t = t.m_Parent) s = Vector3.Scale(t.localScale, s);
                return s;
            }
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.x != 0f || d.y != 0f || d.z != 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        /// <summary>
        /// Walks a copy of the child list made when enumeration starts, so reparenting children
        /// inside a foreach changes nothing in the loop; Unity's enumerator reads the live children
        /// by index, so there moving a child out mid-loop skips the next one.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);

        // Moves under parent (null: scene root, last); keeps the world pose when worldPositionStays. In play mode
        // a change of activeInHierarchy sends OnEnable/OnDisable (and Awake) as Unity does.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            for (var t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot make a transform a child of itself or of its children.", this); return; }
            var go = m_GameObject;
            bool wasLive = go.IsLive, template = root.m_GameObject.m_Template;
            Vector3 wp = default, ws = default;
            Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            var old = m_Parent;
            var siblings = Siblings;
            siblings?.RemoveAt(siblings.LastIndexOf(this));
            m_Parent = parent;
            if (parent != null) { parent.m_Children.Add(this); go.m_Template = false; }
            else { go.m_Template = template; if (!template) SceneState.roots.Add(this); }
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            old?.OnChildrenChanged();
            parent?.OnChildrenChanged();
            OnParentChanged();
            SceneState.LiveChanged(go, wasLive);
        }

        // The list this transform is in: its parent's children, or the scene's roots (null for a template root).
        internal List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children
            : m_GameObject.m_Template || m_Destroyed ? null : SceneState.roots;

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) return;
            s.Remove(this);
            s.Insert(System.Math.Clamp(index, 0, s.Count), this);
            m_Parent?.OnChildrenChanged();
        }
    }
}
