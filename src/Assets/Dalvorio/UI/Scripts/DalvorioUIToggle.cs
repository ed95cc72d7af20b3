/*
 * Toggle whose click or submit only fires onToggled, since these overrides never call the base
 * Toggle handlers. Clicks other than the left button are ignored, as are events while the toggle
 * is inactive or not interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class DalvorioUIToggle : Toggle
{
    [System.Serializable]
    public class DalvorioUIToggleEvent : UnityEvent { };

    public DalvorioUIToggleEvent onToggled = new DalvorioUIToggleEvent();

    // Trigger all registered callbacks.
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        SendEvent();
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        SendEvent();
    }

    private void SendEvent()
    {
        if (!IsActive() || !IsInteractable())
            return;

        onToggled.Invoke();
    }
}
