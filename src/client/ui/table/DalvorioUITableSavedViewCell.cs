using UnityEngine;
using UnityEngine.Events;

// A row of the saved views panel, {view Transform, isReset}: shows the view's name and, when pressed, moves to
// that view; the row {null, true} resets the saved view camera. Its toggle acts as a button (always off).
public class DalvorioUITableSavedViewCell : DalvorioUITableVisibilityCell
{
	public const string RESET_LABEL = "Reset Camera";

	private Transform m_view;

	public override void BindRow(object[] row)
	{
		m_view = row[0] as Transform;
		bool isReset = (bool)row[1];
		base.BindRow(new object[] { isReset || null == m_view ? RESET_LABEL : m_view.name, isReset });
	}

	protected override DalvorioSceneManager.EnabledState GetEnabledState()
	{
		return DalvorioSceneManager.EnabledState.Off;
	}

	protected override void AddListener(UnityAction action) { }

	protected override void RemoveListener(UnityAction action) { }

	public override void OnToggled()
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		if (m_isAggregateCell)
		{
			sceneManager.ResetSavedViewCamera();
		}
		else if (null != m_view)
		{
			sceneManager.MoveToSavedView(m_view);
		}
	}
}
