/*
 * Moves a pointer object to each HUD raycast hit, aligned with the surface normal, and hides it on
 * a miss or when the component is disabled; a button toggles the component's enabled state.
 */
using UnityEngine;

public class DalvorioHUDPointerHandler : DalvorioHUDManager.RaycastHandler {

  private const string INPUT_BUTTON_TOGGLE_POINTER = "[M] HUD - Toggle Pointer";

  public Transform m_pointer;

  private Transform m_currentTransform;
  private DalvorioHUDCustomCursor m_currentCustomCursor;

  public override void OnHandleKeyInput() {
    if (Input.GetButtonDown(INPUT_BUTTON_TOGGLE_POINTER)) {
      enabled = !enabled;
    }
  }

  public override void OnRaycastResult(bool hitFound, DalvorioHUDManager.DalvorioHUDHitInfo hitInfo, Ray ray) {
    if (!hitFound) {
      m_pointer.gameObject.SetActive(false);
      return;
    }

    m_pointer.gameObject.SetActive(true);
    m_pointer.position = hitInfo.GetPoint();
    m_pointer.up = hitInfo.GetNormal();
  }

  public void OnDisable() {
    m_pointer.gameObject.SetActive(false);
  }
}
