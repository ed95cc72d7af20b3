using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public abstract class DalvorioMapping : ScriptableObject
{
	public abstract int GetNumEntries();
	public abstract void SetEntryToDefaultValue( int index);
}

/// <summary>
/// Entry order is priority: the first entry whose criteria match wins, both in
/// GetFirstMatchingEntry and in ApplyMappingToElements.
/// </summary>
[Serializable]
public abstract class DalvorioMapping<T> : DalvorioMapping
	where T : DalvorioMappingEntry
{
	public List<T> m_mappingEntries;

	/// <summary>
	/// Not serialized. It is filled only during ApplyMappingToElements and is empty otherwise.
	/// </summary>
	[NonSerialized]
	protected List<Dalvorio.DalvorioCriteriaList> m_criteriaLists;

	public virtual void ApplyMappingToElements( Transform rootTransform,
	                                            bool applyToRoot)
	{
		if (m_mappingEntries == null)
			return;

		// Criteria list i belongs to entry i. Overrides rely on this when they index the entry
		// list, passed as data, by criteriaIndex.
		BuildCriteriaList();
		// firstMatchOnly is true, so each element is reported for at most one entry.
		Dalvorio.DalvorioUtility.VisitElements( rootTransform, applyToRoot, m_criteriaLists, ApplyMappingToElement, true, m_mappingEntries );
		ClearCriteriaList();
	}

	/// <summary>
	/// criteriaIndex indexes the entry list passed in data. This base version ignores every match.
	/// </summary>
	protected virtual void ApplyMappingToElement(GameObject elementObj,
	                                             int criteriaIndex,
	                                             object data) {}

	// get the first matching entry for the specified element info
	// (the value of the first entry for which the criteria is met)
	public T GetFirstMatchingEntry( Dalvorio.IDalvorioElementInfo elementInfo)
	{
		if (m_mappingEntries == null)
			return null;
		for (int entryIndex = 0, entryCount = m_mappingEntries.Count ; entryIndex < entryCount ; ++entryIndex)
		{
			if (m_mappingEntries[entryIndex].m_criteriaList.MatchElement( elementInfo))
				return m_mappingEntries[entryIndex];
		}
		return null;
	}
	
	// get a list of all matching entries (for all entries whose criteria is met)
	public List<T> GetAllMatchingEntries( Dalvorio.IDalvorioElementInfo elementInfo)
	{
		List<T> matchingEntries = new List<T>();
		if (m_mappingEntries == null)
			return matchingEntries;
		for (int entryIndex = 0, entryCount = m_mappingEntries.Count; entryIndex < entryCount; ++entryIndex)
		{
			if (m_mappingEntries[entryIndex].m_criteriaList.MatchElement( elementInfo))
				matchingEntries.Add( m_mappingEntries[entryIndex]);
		}
		return matchingEntries;
	}
	
	// build the list of mapping criteria (hang on to the list until the criteria are no longer needed)
	protected void BuildCriteriaList()
	{
		if (m_criteriaLists == null)
			m_criteriaLists = new List<Dalvorio.DalvorioCriteriaList>();
		else
			m_criteriaLists.Clear();

		if (m_mappingEntries == null)
			return;
		
		for (int entryIndex = 0, entryCount = m_mappingEntries.Count; entryIndex < entryCount; ++entryIndex)
			m_criteriaLists.Add( m_mappingEntries[entryIndex].m_criteriaList);
	}
	
	// clear the list of mapping criteria
	protected void ClearCriteriaList()
	{
		if (m_criteriaLists != null)
			m_criteriaLists.Clear();
	}

	public override int GetNumEntries()
	{
		if (m_mappingEntries == null)
			return 0;
		else
			return m_mappingEntries.Count;
	}

	/// <summary>
	/// index must be within the entry list. A null list makes this a no-op.
	/// </summary>
	public override void SetEntryToDefaultValue( int index)
	{
		if (m_mappingEntries == null)
			return;

		m_mappingEntries[index].ResetToDefaultValue();
	}
}
