// Replacement for Tacticsoft's TableView add-on's TableView and ITableViewDataSource (see README): ReloadData asks
// the data source for every row's cell (no scrolling virtualisation) and lays the cells out one under the other,
// top-stretched in the content (the ScrollRect's content on this object, else this RectTransform), whose height
// (sizeDelta, and a LayoutElement's preferred height if it has one) becomes the sum of the row heights.
// Cells of the previous load are kept, inactive, for GetReusableCell.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tacticsoft
{
	public interface ITableViewDataSource
	{
		int GetNumberOfRowsForTableView(TableView tableView);
		float GetHeightForRowInTableView(TableView tableView, int row);
		TableViewCell GetCellForRowInTableView(TableView tableView, int row);
	}

	public class TableView : MonoBehaviour
	{
		private readonly List<TableViewCell> m_cells = new List<TableViewCell>();
		private readonly List<TableViewCell> m_reusableCells = new List<TableViewCell>();

		public ITableViewDataSource dataSource { get; set; }

		public TableViewCell GetReusableCell(string reuseIdentifier)
		{
			int index = m_reusableCells.FindIndex(c => null != c && c.reuseIdentifier == reuseIdentifier);
			if (index < 0)
			{
				return null;
			}
			TableViewCell cell = m_reusableCells[index];
			m_reusableCells.RemoveAt(index);
			return cell;
		}

		public void ReloadData()
		{
			foreach (TableViewCell cell in m_cells)
			{
				if (null != cell)
				{
					cell.gameObject.SetActive(false);
					m_reusableCells.Add(cell);
				}
			}
			m_cells.Clear();
			ScrollRect scrollRect = GetComponent<ScrollRect>();
			RectTransform content = null != scrollRect && null != scrollRect.content ? scrollRect.content : transform as RectTransform;
			float top = 0f;
			for (int row = 0, rows = null == dataSource ? 0 : dataSource.GetNumberOfRowsForTableView(this); row < rows; ++row)
			{
				float height = dataSource.GetHeightForRowInTableView(this, row);
				TableViewCell cell = dataSource.GetCellForRowInTableView(this, row);
				cell.transform.SetParent(content, false);
				cell.transform.SetAsLastSibling();
				RectTransform cellRect = cell.transform as RectTransform;
				if (null != cellRect)
				{
					cellRect.anchorMin = new Vector2(0f, 1f);
					cellRect.anchorMax = new Vector2(1f, 1f);
					cellRect.pivot = new Vector2(0.5f, 1f);
					cellRect.sizeDelta = new Vector2(0f, height);
					cellRect.anchoredPosition = new Vector2(0f, -top);
				}
				cell.gameObject.SetActive(true);
				m_cells.Add(cell);
				top += height;
			}
			if (null != content)
			{
				content.sizeDelta = new Vector2(content.sizeDelta.x, top);
				LayoutElement layoutElement = content.GetComponent<LayoutElement>();
				if (null != layoutElement)
				{
					layoutElement.preferredHeight = top;
				}
			}
		}
	}
}
