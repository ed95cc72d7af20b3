/*
 * Shows details for the scene element selected in the parent UI: item class, description, level
 * and a Category/Name/Value property table. While active, it listens for selection changes, and it
 * unsubscribes on deactivation. After each update, it scrolls to the top and asks the window to
 * re-check the scrollbar, rebinding the table when the bar flips.
 */
using System.Collections.Generic;
using Dalvorio;
using Tacticsoft;
using UnityEngine;

public class DalvorioUIElementInfoPanel : DalvorioUIPanel
{
	/// <summary>
	/// Three equal columns matching the Category, Name and Value heading.
	/// </summary>
	private static readonly List<float> m_columnWidths = new List<float>()
	{ 1f / 3, 1f / 3, 1f / 3 };

	public DalvorioUITableDataSource m_dataSource;

	public DalvorioHUDTextCell m_levelInfo;
	public DalvorioHUDTextCell m_itemName;
	public DalvorioHUDTextCell m_itemDescription;
	public RectTransform m_propertySpacer;
	public RectTransform m_propertyHeading;
	public TableView m_propertyTable;
	public GameObject m_noElementCell;

	private DalvorioUIWindow m_window;
	private UnityEngine.UI.ScrollRect m_scrollRect;
	private IDalvorioElementInfo m_currentInfo;

	protected override void Awake()
	{
		base.Awake();
		// Both come from ancestors, so the panel must sit under a window and a ScrollRect.
		m_window = GetComponentInParent<DalvorioUIWindow>();
		m_scrollRect = GetComponentInParent<UnityEngine.UI.ScrollRect>();
	}

	/// <summary>
	/// Set by the first non-null info and never cleared, so later resizes keep reflowing the table.
	/// </summary>
	private bool m_dataBound;
	
	public override void OnPanelSizeChanged(float width, float height)
	{
		base.OnPanelSizeChanged(width, height);
		// Before the first bind the data source has nothing to lay out, so resizes are not
		// forwarded.
		if (m_dataBound)
		{
			m_dataSource.OnWindowResized(false);
		}
	}

	public override void OnPanelActivated()
	{
		base.OnPanelActivated();
		if (null != m_window.m_parentUI)
		{
			m_window.m_parentUI.OnSelectionChanged.AddListener(OnSelectionChanged);
			DalvorioSceneElement newSelection = m_window.m_parentUI.SelectedElement;
			IDalvorioElementInfo info = null == newSelection ? null : newSelection.ElementInfo;
			// Skips the rebuild when the selection is unchanged since the panel was last shown.
			if (m_currentInfo != info)
			{
				UpdateElementInfo(info);
			}
		}
	}
	
	public override void OnPanelDeactivated()
	{
		base.OnPanelDeactivated();
		if (null != m_window.m_parentUI)
		{
			m_window.m_parentUI.OnSelectionChanged.RemoveListener(OnSelectionChanged);
		}
	}

	public void OnSelectionChanged(DalvorioSceneElement previous, DalvorioSceneElement current)
	{
		if (previous == current)
		{
			return;
		}
		if (null == current)
		{
			UpdateElementInfo(null);
		}
		else
		{
			UpdateElementInfo(current.ElementInfo);
		}
	}

	public void UpdateElementInfo(IDalvorioElementInfo elementInfo)
	{
		m_currentInfo = elementInfo;
		bool noElementInfo = null == elementInfo;
		// Don't want to unbind the data if no info selected, since we then don't
		// know how to rebind again if selected is non-null
		if (!m_dataBound && !noElementInfo)
		{
			m_dataBound = true;
		}
		
		// With null info, every section below hides and only the placeholder cell shows.
		m_noElementCell.SetActive(noElementInfo);

		bool hasAnyProperties = false;

		// Item class
		if (!noElementInfo && elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.ItemClass))
		{
			m_itemName.gameObject.SetActive(true);
			m_itemName.m_texts[0].text = elementInfo.ItemClass;
		}
		else
		{
			m_itemName.gameObject.SetActive(false);
		}

		// Item description
		string itemDescription = noElementInfo ? null : elementInfo.ItemDescription;
		if (!noElementInfo && !string.IsNullOrEmpty(itemDescription))
		{
			m_itemDescription.gameObject.SetActive(true);
			m_itemDescription.m_texts[0].text = itemDescription;
		}
		else
		{
			m_itemDescription.gameObject.SetActive(false);
		}
		
		// Level
		if (!noElementInfo && elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.Level))
		{
			m_levelInfo.gameObject.SetActive(true);
			m_levelInfo.m_texts[0].text = elementInfo.Level;
		}
		else
		{
			m_levelInfo.gameObject.SetActive(false);
		}

		// Properties
		object tableHeading = noElementInfo ? null : new List<string>() { "Category", "Name", "Value" };
		List<object> tableData = noElementInfo ? null : new List<object>();
		
		if (!noElementInfo && elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.ItemProperty))
		{
			m_propertyTable.gameObject.SetActive(true);
			hasAnyProperties = true;

			DalvorioItemPropertyList properties = elementInfo.ItemPropertyList;
			// One three-string row per property, in list order.
			for (int i = 0, count = properties.Count; i < count; ++i)
			{
				DalvorioItemPropertyList.DalvorioItemProperty property = properties.Get(i);
				List<string> row = new List<string>();
				row.Add(property.Category);
				row.Add(property.Name);
				row.Add(property.Value);
				tableData.Add(row);
			}
			m_dataSource.BindData(tableHeading, tableData, m_columnWidths);
		}
		else
		{
			m_propertyTable.gameObject.SetActive(false);
		}
		
		// 1 means scrolled to the top.
		m_scrollRect.verticalNormalizedPosition = 1;
		m_propertySpacer.gameObject.SetActive(hasAnyProperties);
		m_propertyHeading.gameObject.SetActive(hasAnyProperties);
		Canvas.ForceUpdateCanvases();
		// A flip changes the viewport width, so layout is forced again before the table is
		// rebound.
		bool updated = m_window.UpdateScrollBar();
		if (updated)
		{
			Canvas.ForceUpdateCanvases();
			// After updating the scroll bar status if the window re-layouts then the cells
			// tend to render wrongly for a few frames before snapping to the correct rect.
			// Work around this by rebinding the table layout.
			if (hasAnyProperties)
			{
				m_dataSource.MarkCellsForCanvasUpdate();
				m_dataSource.BindData(tableHeading, tableData, m_columnWidths);
			}
		}
	}
}
