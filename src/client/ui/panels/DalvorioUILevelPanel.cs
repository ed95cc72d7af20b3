/*
 * Lists the scene's levels in a table, rebuilt on every activation, with an "All Levels" row first
 * when any level exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class DalvorioUILevelPanel : DalvorioUIPanel
{
	public DalvorioUITableDataSource m_dataSource;

	public override void OnPanelActivated()
	{
		BindLevelsToTable();
	}

	public override void OnPanelSizeChanged(float width, float height)
	{
		base.OnPanelSizeChanged(width, height);
		m_dataSource.OnWindowResized(false);
	}
	
	private void BindLevelsToTable()
	{
		List<string> levels = DalvorioSceneManager.Instance.Levels;
		List<object> rowData = new List<object>();
		for (int i = 0, count = levels.Count; i < count; ++i)
		{
			// Each row is the level name plus a flag marking the aggregate row.
			rowData.Add(new object[] { levels[i], false });
		}

		if (rowData.Count != 0)
		{
			rowData.Insert(0, new object[] { "All Levels", true });
		}

		m_dataSource.BindData(rowData);
	}
}
