// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic, Text and Image: colours and texts held as data,
// nothing drawn. Text's preferred size comes from a fixed-width stand-in font.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // Drawn: under an enabled canvas with no disabled canvas above it.
        internal bool IsDrawn(out Canvas root)
        {
            root = null;
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Canvas>()) { if (!c.enabled) return false; root = c; }
            return root != null;
        }

        protected override void OnEnable() { base.OnEnable(); SetLayoutDirty(); }
        protected override void OnDisable() { SetLayoutDirty(); base.OnDisable(); }
        protected override void OnTransformParentChanged() => SetLayoutDirty();

        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    // (Here also the layout-element defaults of Text and Image.)
    public abstract class MaskableGraphic : Graphic
    {
        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set { value ??= string.Empty; if (m_Text != value) { m_Text = value; SetLayoutDirty(); } }
        }

        private string[] Lines => m_Text.Split('\n');
        public virtual float preferredWidth { get { int n = 0; foreach (var l in Lines) n = Math.Max(n, l.TrimEnd('\r').Length); return n * m_FontSize * 0.5f; } }
        public virtual float preferredHeight => Lines.Length * m_FontSize * 1.15f;
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        // Without a sprite an Image asks for no size.
        public virtual float preferredWidth => 0f;
        public virtual float preferredHeight => 0f;
    }
}

