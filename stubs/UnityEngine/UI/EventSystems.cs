// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem (current, drag threshold, UI raycasts),
// BaseEventData, PointerEventData, RaycastResult, ExecuteEvents and the handler interfaces. No input module:
// callers send the events through ExecuteEvents or call the handlers.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnTransformParentChanged() { }
        internal void SendDimensionsChange() => OnRectTransformDimensionsChange();
        internal void SendParentChanged() => OnTransformParentChanged();
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public int pixelDragThreshold = 10;

        // The first enabled one.
        public static EventSystem current { get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; } }

        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        // The UI graphics under eventData.position, topmost first (as Unity's GraphicRaycasters find them): overlay
        // canvases above the others, later in hierarchy order above earlier.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var graphics = Object.FindObjectsOfType<Graphic>(); // hierarchy order
            for (int pass = 0; pass < 2; pass++)
                for (int i = graphics.Length - 1; i >= 0; i--)
                {
                    var g = graphics[i];
                    if (!g.isActiveAndEnabled || !g.raycastTarget || !g.IsDrawn(out Canvas root)) continue;
                    Camera cam = Canvas.EventCamera(root);
                    if ((cam == null) != (pass == 0) || (root.renderMode == RenderMode.WorldSpace && cam == null)) continue;
                    // Only the rect and the enabled canvas groups decide a hit here. Unity's
                    // Graphic.Raycast also asks ICanvasRaycastFilter components such as masks and
                    // Image alpha tests, so areas they would cut away still hit in this stub.
                    if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, eventData.position, cam, out Vector3 world)
                        || !g.rectTransform.rect.Contains(g.rectTransform.InverseTransformPoint(world)) || !GroupsAllow(g.transform, x => x.blocksRaycasts)) continue;
                    raycastResults.Add(new RaycastResult
                    {
                        gameObject = g.gameObject, distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, world),
                        index = raycastResults.Count, screenPosition = eventData.position, worldPosition = world
                    });
                }
        }

        // Enabled CanvasGroups up the hierarchy (up to one that ignores parent groups) must all allow it.
        internal static bool GroupsAllow(Transform t, Func<CanvasGroup, bool> allows)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!allows(g)) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return true;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here; Unity's BaseEventData keeps it for
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Unity also defines Right = 1 and Middle = 2.
        /// </summary>
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        // Unity derives it from the raycast module that found the pressed object; there are none here.
        public Camera pressEventCamera { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public float index;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static PointerEventData P(BaseEventData d) => d as PointerEventData ?? throw new ArgumentException("Invalid type: " + d?.GetType() + " passed to event expecting PointerEventData");

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(P(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(P(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(P(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(P(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(P(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(P(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(P(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(P(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        // Calls the function on every active and enabled handler of type T on the object; true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            // Handlers run with no exception guard here, so one that throws stops the rest and the
            // exception reaches the caller. Unity logs the exception and goes on to the next
            // handler.
            var handlers = Array.FindAll(target.GetComponents<T>(), h => !(h is Behaviour b) || b.isActiveAndEnabled);
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Length > 0;
        }
    }
}
