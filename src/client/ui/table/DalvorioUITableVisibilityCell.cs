/*
 * Keeps a table cell's toggle in step with a visibility state read from a subclass. BindRow stores
 * the row's label and aggregate flag, and Refresh maps the state onto the toggle and the partial
 * indicator. The subclass's change event and the toggle's onToggled are subscribed only between
 * OnEnable and OnDisable.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// A table row {label, isAggregate}: its toggle shows the state its subclass gives (On: on, Off: off, Partial: off
// with the partial indicator shown, Undefined: not interactable), refreshed when the subclass's event fires while
// the cell is enabled; the toggle's onToggled calls OnToggled.
public abstract class DalvorioUITableVisibilityCell : TableViewCell
{
	public Text m_label;
	public DalvorioUIToggle m_toggle;
	[Tooltip("Shown when the state is Partial (may be null)")]
	public GameObject m_partialIndicator;

	protected bool m_isAggregateCell;
	/// <summary>
	/// Until a row has been bound, Refresh does nothing and OnEnable subscribes nothing.
	/// </summary>
	private bool m_bound;
	/// <summary>
	/// Guards StartListening and StopListening so that AddListener and RemoveListener stay paired
	/// and the cell never adds itself twice.
	/// </summary>
	private bool m_listening;
	private UnityAction m_refreshAction;
	private UnityAction m_toggledAction;

	protected abstract DalvorioSceneManager.EnabledState GetEnabledState();
	protected abstract void AddListener(UnityAction action);
	protected abstract void RemoveListener(UnityAction action);
	public abstract void OnToggled();

	public virtual void BindRow(object[] row)
	{
		// Drops the previous row's subscription. The cell subscribes again here only if it is
		// enabled and active now; otherwise OnEnable does it later.
		StopListening();
		m_label.text = row[0] as string;
		// row[1] must hold a bool or the cast throws; a row[0] that is not a string leaves the
		// label null.
		m_isAggregateCell = (bool)row[1];
		m_bound = true;
		if (enabled && gameObject.activeInHierarchy)
		{
			StartListening();
		}
		Refresh();
	}

	public void Refresh()
	{
		if (!m_bound)
		{
			return;
		}
		// With no scene manager instance the subclass is not asked: the state counts as Undefined,
		// so the toggle goes off and non-interactable.
		DalvorioSceneManager.EnabledState state = null == DalvorioSceneManager.Instance
			? DalvorioSceneManager.EnabledState.Undefined : GetEnabledState();
		m_toggle.interactable = state != DalvorioSceneManager.EnabledState.Undefined;
		m_toggle.isOn = state == DalvorioSceneManager.EnabledState.On;
		if (null != m_partialIndicator)
		{
			m_partialIndicator.SetActive(state == DalvorioSceneManager.EnabledState.Partial);
		}
	}

	protected virtual void OnEnable()
	{
		if (null == m_toggledAction)
		{
			m_toggledAction = OnToggled;
		}
		if (null != m_toggle)
		{
			m_toggle.onToggled.AddListener(m_toggledAction);
		}
		if (m_bound)
		{
			StartListening();
			Refresh();
		}
	}

	protected virtual void OnDisable()
	{
		if (null != m_toggle)
		{
			m_toggle.onToggled.RemoveListener(m_toggledAction);
		}
		StopListening();
	}

	private void StartListening()
	{
		if (!m_listening)
		{
			if (null == m_refreshAction)
			{
				m_refreshAction = Refresh;
			}
			AddListener(m_refreshAction);
			m_listening = true;
		}
	}

	private void StopListening()
	{
		if (m_listening)
		{
			RemoveListener(m_refreshAction);
			m_listening = false;
		}
	}
}
