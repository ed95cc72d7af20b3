/*
 * Highlights the element the HUD currently points at, using one Highlighter and m_highlightColor.
 * Enabling the component highlights the manager's current element and disabling clears it. The
 * toggle button flips enabled, so highlighting turns on and off through those Unity callbacks.
 */
using UnityEngine;

public class DalvorioHUDHighlightHandler : DalvorioHUDManager.RaycastHandler {
	private const int HIGHLIGHTER_PRIORITY = 1;
	private const string INPUT_BUTTON_TOGGLE_HIGHLIGHT = "[M] HUD - Toggle Highlight";
	
	public Color m_highlightColor = Color.magenta;

	private DalvorioSceneElement.Highlighter m_highlighter = new DalvorioSceneElement.Highlighter(HIGHLIGHTER_PRIORITY);
	
	void OnEnable() {
		HighlightElement(m_hudManager.m_currentElementInfo);
	}
	
	void OnDisable() {
		ClearHighlight();
	}

	public override void OnHandleKeyInput() {
		if(Input.GetButtonDown(INPUT_BUTTON_TOGGLE_HIGHLIGHT)) {
			enabled = !enabled;
		}
	}

	public override void OnElementInfoChanged(Dalvorio.IDalvorioElementInfo currentElement, Dalvorio.IDalvorioElementInfo previousElement, DalvorioHUDManager.DalvorioHUDHitInfo hitInfo, Ray ray) {
		HighlightElement(currentElement);
	}
	
	#region internal

	/// <summary>
	/// Clears first, so at most one element is highlighted by this handler. It then stops without a
	/// highlight when the element is null, has no GameObject, or lacks DalvorioSceneElement.
	/// </summary>
	private void HighlightElement(Dalvorio.IDalvorioElementInfo elementInfo) {
		ClearHighlight();
		if(null == elementInfo) {
			return;
		}
		
		var gameObj = Dalvorio.DalvorioUtility.GetGameObjectFromElementInfo(elementInfo);
		if(null == gameObj) {
			return;
		}
		
		var sceneElement = gameObj.GetComponent<DalvorioSceneElement>();
		if(null == sceneElement) {
			return;
		}
		
		m_highlighter.SetHighlight(sceneElement, m_highlightColor);
	}
	
	private void ClearHighlight() {
		m_highlighter.ClearAllHighlights();
	}

	#endregion
}
