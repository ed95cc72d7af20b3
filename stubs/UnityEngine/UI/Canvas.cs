// Stand-in for Unity's UnityEngine.Canvas, RenderMode, CanvasGroup and UnityEngine.UI.CanvasScaler (its Unit enum):
// nothing is drawn; ForceUpdateCanvases runs the pending layout rebuilds.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        public float referencePixelsPerUnit = 100f;
        public Camera worldCamera;
        public float planeDistance = 100f;
        private static Vector2 s_LastScreen;

        public RenderMode renderMode
        {
            get => isRootCanvas ? m_RenderMode : rootCanvas.renderMode;
            set { m_RenderMode = value; RootChanged(); }
        }

        // A nested canvas uses its root's scale factor; a root screen-space canvas's rect follows it.
        public float scaleFactor
        {
            get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor;
            set { if (value > 0f && value != m_ScaleFactor) { m_ScaleFactor = value; RootChanged(); } }
        }

        public bool isRootCanvas
        {
            get { for (var t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }

        private void RootChanged()
        {
            if (isRootCanvas && m_RenderMode != RenderMode.WorldSpace && transform is RectTransform rt) rt.DimensionsChanged();
        }

        // The camera UI raycasts use for graphics under this (root) canvas: null for overlay.
        internal static Camera EventCamera(Canvas root)
        {
            if (root.renderMode == RenderMode.ScreenSpaceOverlay || (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera == null)) return null;
            return root.worldCamera;
        }

        // Unity runs this before rendering each frame (Host.RunFrame calls it): pending layout rebuilds.
        public static void ForceUpdateCanvases()
        {
            var screen = new Vector2(Screen.width, Screen.height);
            if (screen != s_LastScreen)
            {
                s_LastScreen = screen;
                foreach (var c in Object.FindObjectsOfType<Canvas>()) c.RootChanged();
            }
            LayoutRebuilder.RunPending();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
    }
}
