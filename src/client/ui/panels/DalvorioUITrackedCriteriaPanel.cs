/*
 * Lists tracked criteria names alphabetically, led by an "All Tracked Criteria" row. The list is
 * rebuilt on every activation, and the table is hidden in favour of a placeholder when there are
 * none.
 */
using System;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;

public class DalvorioUITrackedCriteriaPanel : DalvorioUIPanel
{
	public DalvorioUITableDataSource m_dataSource;
	public TableView m_tableView;
	public GameObject m_noCriteriaCell;

	public override void OnPanelActivated()
	{
		BindCriteriaToTable();
	}

	public override void OnPanelSizeChanged(float width, float height)
	{
		base.OnPanelSizeChanged(width, height);
		if (m_tableView.gameObject.activeInHierarchy)
		{
			m_dataSource.OnWindowResized(false);
		}
	}

	private void BindCriteriaToTable()
	{
		List<string> criteria = DalvorioSceneManager.Instance.TrackedCriteriaNames;
		// Reorders the list object returned by TrackedCriteriaNames in place, ignoring case under
		// the current culture.
		criteria.Sort(StringComparer.CurrentCultureIgnoreCase);

		List<object> rowData = new List<object>();
		for (int i = 0, count = criteria.Count; i < count; ++i)
		{
			rowData.Add(new object[] { criteria[i], false });
		}

		bool hasData = rowData.Count != 0;
		m_noCriteriaCell.SetActive(!hasData);
		if (hasData)
		{
			// The aggregate row is added only when at least one criterion exists.
			rowData.Insert(0, new object[] { "All Tracked Criteria", true });
			m_tableView.gameObject.SetActive(true);
			m_dataSource.BindData(rowData);
		}
		else
		{
			m_tableView.gameObject.SetActive(false);
		}
	}
}
