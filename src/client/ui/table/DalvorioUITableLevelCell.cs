/*
 * Visibility cell for level rows: it reads the enabled state of one level or of all levels from
 * the scene manager. It subscribes to level-state changes through the hooks, and toggling
 * activates or deactivates the scene elements of that level, or of every level.
 */
using UnityEngine;
using UnityEngine.Events;

public class DalvorioUITableLevelCell : DalvorioUITableVisibilityCell
{
	protected override DalvorioSceneManager.EnabledState GetEnabledState()
	{
		if (!m_isAggregateCell)
		{
			return DalvorioSceneManager.Instance.GetLevelState(m_label.text);
		}
		return DalvorioSceneManager.Instance.GetAllLevelsState();
	}

	protected override void AddListener(UnityAction action)
	{
		// Hooks skip subscribing when no scene manager instance exists.
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		if (null != sceneManager)
		{
			sceneManager.OnLevelStateChanged.AddListener(action);
		}
	}

	protected override void RemoveListener(UnityAction action)
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		if (null != sceneManager)
		{
			sceneManager.OnLevelStateChanged.RemoveListener(action);
		}
	}

	public override void OnToggled()
	{
		DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
		// Elements get the inverse of isOn as read at call time; when isOn is true, every affected
		// element is deactivated.
		bool enabled = !m_toggle.isOn;

		if (!m_isAggregateCell)
		{
			// Toggle an individual level on/off
			var elements = sceneManager.GetElementsForLevel(m_label.text);
			// A level with no element list is left alone.
			if (null == elements)
			{
				return;
			}
			for (int i = 0, count = elements.Count; i < count; ++i)
			{
				elements[i].gameObject.SetActive(enabled);
			}
		}
		else
		{
			// Toggle all levels on/off
			var levels = sceneManager.Levels;
			for (int i = 0, count = levels.Count; i < count; ++i)
			{
				var elements = sceneManager.GetElementsForLevel(levels[i]);
				// Levels without elements are skipped so the rest still toggle.
				if (null == elements)
				{
					continue;
				}
				for (int j = 0, elementCount = elements.Count; j < elementCount; ++j)
				{
					elements[j].gameObject.SetActive(enabled);
				}
			}
		}
	}
}
