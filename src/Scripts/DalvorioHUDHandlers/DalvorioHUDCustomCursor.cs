/*
 * Shows or hides the m_cursor object by switching its GameObject's active state; each method does
 * nothing while no cursor is assigned.
 */
using UnityEngine;

public class DalvorioHUDCustomCursor : MonoBehaviour {
	public Transform m_cursor;

	public void ShowCursor() {
		if(null == m_cursor) {
			return;
		}
		m_cursor.gameObject.SetActive(true);
	}

	public void HideCursor() {
		if(null == m_cursor) {
			return;
		}
		m_cursor.gameObject.SetActive(false);
	}

	public void UpdateCursorPosition(Vector3 position) {
		if(null == m_cursor) {
			return;
		}
		Debug.Log("position: " + position);
	}
}
