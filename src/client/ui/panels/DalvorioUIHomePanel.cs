/*
 * Builds a grid of navigation buttons from m_navigationEntries, each switching the window to its
 * target panel with history. On resize, it fits as many fixed-width columns as the available width
 * allows and stretches cells to fill the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUIHomePanel : DalvorioUIPanel
{
	[Serializable]
	public class NavigationEntry
	{
		public string m_buttonName;
		public DalvorioUIPanel m_targetPanel;
	}
	
	public DalvorioUIHomePanelButton m_buttonPrefab;
	public List<NavigationEntry> m_navigationEntries;
	public float m_buttonWidth = 280;

	private GridLayoutGroup m_gridLayout;
	private DalvorioUIWindow m_window;

	protected override void Awake()
	{
		base.Awake();
		m_window = GetComponentInParent<DalvorioUIWindow>();
		// Built once in Awake; entries changed later need an explicit UpdateButtons call.
		UpdateButtons();
	}

	public override void OnPanelActivated()
	{
		if (null == m_gridLayout)
		{
			// Looked up lazily here; OnPanelSizeChanged reads it, so it relies on activation
			// coming first.
			m_gridLayout = GetComponent<GridLayoutGroup>();
		}
	}

	public override void OnPanelSizeChanged(float width, float height)
	{
		base.OnPanelSizeChanged(width, height);
		Vector2 cellSize = m_gridLayout.cellSize;
		float horizontalPadding = m_gridLayout.padding.left + m_gridLayout.padding.right;
		float availableWidth = width - horizontalPadding;
		// Narrower than one button gives one column at the available width. Otherwise, with 700
		// available, 280 buttons and 10 spacing: remaining 420, 420/290 floors to 1, giving 2
		// columns of (700-10)/2 = 345.
		if (availableWidth < m_buttonWidth)
		{
			cellSize.x = Mathf.Max(0, availableWidth);
		}
		else
		{
			float remainingWidth = availableWidth - m_buttonWidth;
			int columns = 1 + Mathf.FloorToInt(remainingWidth / (m_buttonWidth + m_gridLayout.spacing.x));
			cellSize.x = Mathf.Max(0, (availableWidth - (columns - 1) * m_gridLayout.spacing.x) / columns);
		}
		m_gridLayout.cellSize = cellSize;
		Canvas.ForceUpdateCanvases();
	}

	public void UpdateButtons()
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			// Destroy is deferred to the end of the frame, so childCount doesn't shrink during the
			// loop and every existing child is visited.
			Destroy(transform.GetChild(i).gameObject);
		}

		for (int i = 0, count = m_navigationEntries.Count; i < count; ++i)
		{
			DalvorioUIHomePanelButton button = Instantiate(m_buttonPrefab);
			button.transform.SetParent(transform, false);
			button.m_text.text = m_navigationEntries[i].m_buttonName;
			// Copied to a local so each listener captures its own entry's panel.
			DalvorioUIPanel targetPanel = m_navigationEntries[i].m_targetPanel;

			// Centralizes the process of switching panels in here to avoid requiring
			// hooking directly to this button component in the prefab instance.
			button.m_button.onClick.AddListener(() => { m_window.SetActivePanel(targetPanel); });
		}
	}
}
