/*
 * Ties a visibility row to DalvorioSceneManager.Instance. The state comes from the criteria named
 * by the row's label text, or from the manager's aggregate state for the aggregate row. The
 * listener methods subscribe the row to OnCriteriaStateChanged, and toggling sets the criteria
 * elements' GameObjects active or inactive.
 */
using System.Collections.Generic;
using UnityEngine.Events;

// A row of the tracked criteria panel: the named tracked criteria of the scene manager, or all of them for the
// aggregate row; switching sets their elements active or not.
public class DalvorioUITableTrackedCriteriaCell : DalvorioUITableVisibilityCell
{
	protected override DalvorioSceneManager.EnabledState GetEnabledState()
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		if (m_isAggregateCell)
		{
			return sceneManager.GetAllTrackedCriteriaState();
		}
		DalvorioSceneManager.TrackedCriteria criteria = sceneManager.GetTrackedCriteria(m_label.text);
		// A label that names no tracked criteria gives Undefined.
		return null == criteria ? DalvorioSceneManager.EnabledState.Undefined : criteria.GetEnabledState();
	}

	protected override void AddListener(UnityAction action)
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		// With no scene manager instance, the row subscribes to nothing.
		if (null != sceneManager)
		{
			sceneManager.OnCriteriaStateChanged.AddListener(action);
		}
	}

	protected override void RemoveListener(UnityAction action)
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		if (null != sceneManager)
		{
			sceneManager.OnCriteriaStateChanged.RemoveListener(action);
		}
	}

	public override void OnToggled()
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		// The elements take the opposite of the toggle's current isOn: a toggle that shows on
		// deactivates them.
		bool enabled = !m_toggle.isOn;
		List<DalvorioSceneManager.TrackedCriteria> criteria = m_isAggregateCell
			? sceneManager.AllTrackedCriteria
			: new List<DalvorioSceneManager.TrackedCriteria> { sceneManager.GetTrackedCriteria(m_label.text) };
		for (int i = 0, count = criteria.Count; i < count; ++i)
		{
			if (null == criteria[i])
			{
				continue;
			}
			List<DalvorioSceneElement> elements = criteria[i].Elements;
			for (int j = 0, elementCount = elements.Count; j < elementCount; ++j)
			{
				// Only the GameObjects' active state is changed here; no event is raised from this
				// method.
				elements[j].gameObject.SetActive(enabled);
			}
		}
	}
}
