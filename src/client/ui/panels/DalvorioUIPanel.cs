/*
 * Base for window panels: it caches the RectTransform and guarantees a LayoutElement. When
 * resized, it makes the panel at least as large as the viewport; the activation hooks do nothing
 * by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUIPanel : MonoBehaviour
{
	public string m_panelName;

	[HideInInspector]
	public RectTransform m_rectTransform;
	protected LayoutElement m_layoutElement;

	protected virtual void Awake()
	{
		m_rectTransform = transform as RectTransform;
		m_layoutElement = GetComponent<LayoutElement>();
		if (null == m_layoutElement)
		{
			m_layoutElement = gameObject.AddComponent<LayoutElement>();
		}
	}

	public virtual void OnPanelSizeChanged(float width, float height)
	{
		// Minimums rather than fixed sizes, so content taller than the viewport can still grow and
		// scroll.
		m_layoutElement.minWidth = width;
		m_layoutElement.minHeight = height;

		Canvas.ForceUpdateCanvases();
	}

	public virtual void OnPanelActivated()
	{

	}

	public virtual void OnPanelDeactivated()
	{

	}
}
