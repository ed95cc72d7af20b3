/*
 * Stores named criteria lists in an asset, kept sorted by m_savedPath so lookups can use binary
 * search. OnEnable creates the list if deserialization left it null, then sorts it. Save inserts
 * at the search's complement index and Rename re-sorts after changing a path, which keeps that
 * order. Every successful change bumps m_modificationIndex, which is not serialized and so starts
 * at 0 whenever the object loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class DalvorioSavedCriteria : ScriptableObject {
	[SerializeField]
	private List<Dalvorio.DalvorioCriteriaList> m_savedLists;

	[NonSerialized] public long m_modificationIndex;

	public List<Dalvorio.DalvorioCriteriaList> SavedLists {
		get { return m_savedLists; }
	}

	/// <summary>
	/// Reused search key: only its path is set before each BinarySearch, and the comparer looks at
	/// nothing else.
	/// </summary>
	private Dalvorio.DalvorioCriteriaList m_dummyList = new Dalvorio.DalvorioCriteriaList();

	public enum ActionResult {
		Success,
		NotFound,
		AlreadyExists
	}

	private static readonly CriteriaNameComparer s_criteriaNameComparer = new CriteriaNameComparer();

	public Dalvorio.DalvorioCriteriaList Get(string path, bool returnCopy) {
		m_dummyList.m_savedPath = path;
		var index = m_savedLists.BinarySearch(m_dummyList, s_criteriaNameComparer);
		if(index >= 0) {
			return Get(index, returnCopy);
		}
		// Returns null when no stored path compares equal under the invariant-culture comparison.
		return null;
	}

	public Dalvorio.DalvorioCriteriaList Get(int index, bool returnCopy) {
		return returnCopy ? Dalvorio.DalvorioCriteriaList.Copy(m_savedLists[index]) : m_savedLists[index];
	}

	public ActionResult Save(Dalvorio.DalvorioCriteriaList criteriaList, string path, bool overwriteIfExists) {
		// Stores a copy, so later edits to the caller's list don't change the saved one.
		var listCopy = Dalvorio.DalvorioCriteriaList.Copy(criteriaList);
		listCopy.m_savedPath = path;

		var index = m_savedLists.BinarySearch(listCopy, s_criteriaNameComparer);
		if(index >= 0) {
			if(overwriteIfExists) {
				m_modificationIndex++;
				m_savedLists[index] = listCopy;
				return ActionResult.Success;
			} else {
				return ActionResult.AlreadyExists;
			}
		}

		m_modificationIndex++;
		// A miss returns the bitwise complement of the insertion point; for example, paths a and c
		// with new path b give ~1, and ~(~1) inserts at index 1.
		m_savedLists.Insert(~index, listCopy);
		return ActionResult.Success;
	}

	public ActionResult Rename(string oldPath, string newPath) {
		var existingEntry = Get(oldPath, false);
		if(null == existingEntry) {
			return ActionResult.NotFound;
		}

		if(PathExists(newPath)) {
			return ActionResult.AlreadyExists;
		}

		m_modificationIndex++;
		existingEntry.m_savedPath = newPath;
		SortList(m_savedLists);
		return ActionResult.Success;
	}

	public ActionResult Delete(string path) {
		// Scans linearly with string.Equals rather than the comparer and removes the first
		// matching entry.
		for(int i = 0, iEnd = m_savedLists.Count; i < iEnd; i++) {
			var entry = m_savedLists[i];
			if(entry.m_savedPath.Equals(path)) {
				m_modificationIndex++;
				m_savedLists.RemoveAt(i);
				return ActionResult.Success;
			}
		}
		return ActionResult.NotFound;
	}

	public bool PathExists(string path) {
		return null != Get(path, false);
	}

	#region internal

	private void OnEnable() {
		if(null == m_savedLists) {
			m_savedLists = new List<Dalvorio.DalvorioCriteriaList>();
		}
		SortList(m_savedLists);
	}

	private void SortList(List<Dalvorio.DalvorioCriteriaList> list) {
		list.Sort(s_criteriaNameComparer);
	}

	#endregion

	private class CriteriaNameComparer : IComparer<Dalvorio.DalvorioCriteriaList> {
		public int Compare (Dalvorio.DalvorioCriteriaList list1, Dalvorio.DalvorioCriteriaList list2)
		{
			return StringComparer.InvariantCulture.Compare(list1.m_savedPath, list2.m_savedPath);
		}
	}
}
