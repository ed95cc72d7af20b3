// Stand-in for Unity's UnityEngine.UI.Selectable, Button, Toggle and Scrollbar (value and size, set by its ScrollRect): state and events; no visuals.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Interactable, and every enabled CanvasGroup above allows interaction.
        public virtual bool IsInteractable() => m_Interactable && EventSystem.GroupsAllow(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;

        private void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn != value) { m_IsOn = value; onValueChanged.Invoke(m_IsOn); } }
        }

        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    /// <summary>
    /// Unity's Scrollbar also raises onValueChanged and moves its handle when its value changes;
    /// this stub only stores value and size clamped to 0..1 and gives no getters.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value, m_Size = 0.2f;
        public float value { set => m_Value = Mathf.Clamp01(value); }
        public float size { set => m_Size = Mathf.Clamp01(value); }
    }
}
