/*
 * Lists saved views in a table on each activation, optionally led by a reset row whose view is
 * null and whose aggregate flag is true. With no saved views, the table is hidden and a
 * placeholder cell is shown instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class DalvorioUISavedViewsPanel : DalvorioUIPanel
{
	public DalvorioUITableDataSource m_dataSource;
	public Tacticsoft.TableView m_tableView;
	public GameObject m_noCriteriaCell;
	public bool m_showResetButton = true;

	public override void OnPanelActivated()
	{
		BindCriteriaToTable();
	}

	public override void OnPanelSizeChanged(float width, float height)
	{
		base.OnPanelSizeChanged(width, height);
		// The table is only active after data was bound, so resizes aren't forwarded to an empty
		// source.
		if (m_tableView.gameObject.activeInHierarchy)
		{
			m_dataSource.OnWindowResized(false);
		}
	}

	private void BindCriteriaToTable()
	{
		List<Transform> criteria = DalvorioSceneManager.Instance.SavedViews;
		List<object> rowData = new List<object>();
		for (int i = 0, count = criteria.Count; i < count; ++i)
		{
			rowData.Add(new object[] { criteria[i], false });
		}

		bool hasData = rowData.Count != 0;
		m_noCriteriaCell.SetActive(!hasData);
		if (hasData)
		{
			if (m_showResetButton)
			{
				// Inserted only after data exists, so the reset row never appears alone.
				rowData.Insert(0, new object[] { null, true });
			}
			m_tableView.gameObject.SetActive(true);
			m_dataSource.BindData(rowData);
		}
		else
		{
			m_tableView.gameObject.SetActive(false);
		}
	}
}
