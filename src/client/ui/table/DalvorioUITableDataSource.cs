/*
 * Both BindData overloads replace m_rows, set m_textRows to choose the cell kind, and call Reload.
 * Reload makes this object the TableView's data source and reloads it. The TableView then asks for
 * the row count, the row heights and a cell per row. m_cells records every cell handed out since
 * the last reload, so MarkCellsForCanvasUpdate can mark their layouts for rebuild.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

// Feeds a TableView: BindData(rows) binds each row (object[] {label or view, isAggregate}) to a cell made from
// m_cellPrefab; BindData(heading, rows, columnWidths) binds the heading (if any) and the rows (List<string>) to
// DalvorioHUDTextCells made from m_textCellPrefab, a Text per column, the columns as fractions of the table width.
public class DalvorioUITableDataSource : MonoBehaviour, ITableViewDataSource
{
	public TableView m_tableView;
	[Tooltip("Cell for the rows of BindData(rows)")]
	public DalvorioUITableVisibilityCell m_cellPrefab;
	[Tooltip("Cell for the rows of BindData(heading, rows, columnWidths)")]
	public DalvorioHUDTextCell m_textCellPrefab;
	public float m_rowHeight = 30f;

	/// <summary>
	/// Starts empty so the row count is 0 before any BindData.
	/// </summary>
	private List<object> m_rows = new List<object>();
	private List<float> m_columnWidths;
	private bool m_textRows;
	private readonly List<TableViewCell> m_cells = new List<TableViewCell>();

	public void BindData(List<object> rows)
	{
		m_textRows = false;
		// The list itself is copied, so later changes to the caller's list don't reach the table;
		// null binds no rows.
		m_rows = null == rows ? new List<object>() : new List<object>(rows);
		Reload();
	}

	public void BindData(object heading, List<object> rows, List<float> columnWidths)
	{
		m_textRows = true;
		// Kept by reference, not copied.
		m_columnWidths = columnWidths;
		m_rows = new List<object>();
		if (null != heading)
		{
			// The heading becomes row 0 and is drawn with the same text cell as the rows, so it
			// must also be a List<string>.
			m_rows.Add(heading);
		}
		if (null != rows)
		{
			m_rows.AddRange(rows);
		}
		Reload();
	}

	// Lays the rows out again for the new size.
	public void OnWindowResized(bool scrollToTop)
	{
		Reload();
		ScrollRect scrollRect = null == m_tableView ? null : m_tableView.GetComponent<ScrollRect>();
		if (scrollToTop && null != scrollRect)
		{
			// In a ScrollRect, a verticalNormalizedPosition of 1 is the top.
			scrollRect.verticalNormalizedPosition = 1f;
		}
	}

	public void MarkCellsForCanvasUpdate()
	{
		for (int i = 0, count = m_cells.Count; i < count; ++i)
		{
			// Cells destroyed since they were handed out compare equal to null and are skipped.
			RectTransform rectTransform = null == m_cells[i] ? null : m_cells[i].transform as RectTransform;
			if (null != rectTransform)
			{
				LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			}
		}
	}

	private void Reload()
	{
		if (null == m_tableView)
		{
			// Falls back to a TableView on the same object; if there is none, the rows stay bound
			// but nothing is shown.
			m_tableView = GetComponent<TableView>();
			if (null == m_tableView)
			{
				return;
			}
		}
		// Cleared because ReloadData requests every visible cell again.
		m_cells.Clear();
		m_tableView.dataSource = this;
		m_tableView.ReloadData();
	}

	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		return m_rows.Count;
	}

	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		return m_rowHeight;
	}

	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		// The row is cast according to the last BindData, so a row of the other shape throws
		// InvalidCastException.
		TableViewCell cell = m_textRows ? GetTextCell(tableView, (List<string>)m_rows[row]) : GetVisibilityCell(tableView, (object[])m_rows[row]);
		// Reused cells are added again, so the list can hold the same cell more than once.
		m_cells.Add(cell);
		return cell;
	}

	private TableViewCell GetVisibilityCell(TableView tableView, object[] row)
	{
		DalvorioUITableVisibilityCell cell = tableView.GetReusableCell(m_cellPrefab.reuseIdentifier) as DalvorioUITableVisibilityCell;
		if (null == cell)
		{
			cell = Instantiate(m_cellPrefab);
		}
		cell.BindRow(row);
		return cell;
	}

	private TableViewCell GetTextCell(TableView tableView, List<string> row)
	{
		TableViewCell prefabCell = m_textCellPrefab.GetComponent<TableViewCell>();
		// When the prefab has no TableViewCell, the type name serves as the reuse identifier.
		TableViewCell cell = tableView.GetReusableCell(null == prefabCell ? typeof(TableViewCell).Name : prefabCell.reuseIdentifier);
		if (null == cell)
		{
			GameObject cellObject = Instantiate(m_textCellPrefab).gameObject;
			cell = cellObject.GetComponent<TableViewCell>();
			if (null == cell)
			{
				// A TableViewCell is added when the prefab's object lacks one, so the TableView
				// always gets a cell.
				cell = cellObject.AddComponent<TableViewCell>();
			}
		}
		// The cell's object must carry a DalvorioHUDTextCell, whose texts are the columns.
		List<Text> texts = cell.GetComponent<DalvorioHUDTextCell>().m_texts;
		float left = 0f;
		for (int i = 0, count = texts.Count; i < count; ++i)
		{
			texts[i].text = i < row.Count ? row[i] : string.Empty;
			// A missing width falls back to an equal share; for example, widths {0.5, 0.3, 0.2}
			// anchor the texts at 0–0.5, 0.5–0.8 and 0.8–1, and four texts without widths get 0.25
			// each. Texts beyond the row's length are blanked.
			float width = null != m_columnWidths && i < m_columnWidths.Count ? m_columnWidths[i] : 1f / count;
			RectTransform rectTransform = texts[i].transform as RectTransform;
			if (null != rectTransform)
			{
				rectTransform.anchorMin = new Vector2(left, 0f);
				rectTransform.anchorMax = new Vector2(left + width, 1f);
				// Zero offsets make each text fill exactly its anchor span.
				rectTransform.offsetMin = Vector2.zero;
				rectTransform.offsetMax = Vector2.zero;
			}
			left += width;
		}
		return cell;
	}
}
