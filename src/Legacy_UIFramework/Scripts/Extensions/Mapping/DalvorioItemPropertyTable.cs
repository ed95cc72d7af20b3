using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dalvorio
{
	/// <summary>
	/// Three sorted, duplicate-free lists (categories, names and category-name pairs), all compared
	/// with invariant culture, ignoring case.
	/// </summary>
	[Serializable]
	public class DalvorioItemPropertyTable
	{
		[Serializable]
		public class CategoryNamePair
		{
			[SerializeField] protected string m_category;
			[SerializeField] protected string m_name;
			
			public CategoryNamePair(string category,
			                        string name)
			{
				m_category = category;
				m_name = name;
			}
			
			public string Category { get { return m_category; } }
			public string Name { get { return m_name; } }
		}

		/// <summary>
		/// Orders by category, then by name, so pairs sharing a category stay together.
		/// </summary>
		private class CategoryNamePairComparer : IComparer<CategoryNamePair>
		{
			// compare to sort by case invariant category, then name
			public int Compare( CategoryNamePair cnp1,
			                    CategoryNamePair cnp2)
			{
				int categoryMatch = StringComparer.InvariantCultureIgnoreCase.Compare( cnp1.Category, cnp2.Category);
				if (categoryMatch != 0)
					return categoryMatch;
				return StringComparer.InvariantCultureIgnoreCase.Compare( cnp1.Name, cnp2.Name);
			}
		}

		/// <summary>
		/// These lists are public. Adding to them directly skips the sorting and deduplication that
		/// BinarySearch depends on.
		/// </summary>
		public List<string> m_categories = new List<string>();
		public List<string> m_names = new List<string>();
		public List<CategoryNamePair> m_categoryNamePairs = new List<CategoryNamePair>();

		// comparer for use with BinarySearch
		private CategoryNamePairComparer m_categoryNamePairComparer  = new CategoryNamePairComparer();

		public DalvorioItemPropertyTable()
		{}

		public void AddProperty( string category,
		                         string name)
		{
			// Each list deduplicates separately. Example: adding (Walls, Height) after (Walls,
			// Width) adds only to the names and the pairs.
			AddSortedEntry( m_categories, category);
			AddSortedEntry( m_names, name);
			AddSortedEntry( m_categoryNamePairs, new CategoryNamePair( category, name));
		}

		public void Clear()
		{
			m_categories.Clear();
			m_names.Clear();
			m_categoryNamePairs.Clear();
		}

		// add an entry if it doesn't already exist in the list
		private void AddSortedEntry( List<string> entryList,
		                             string entry)
		{
			AddSortedEntry( entryList, entry, StringComparer.InvariantCultureIgnoreCase);
		}

		// add an entry if it doesn't already exist in the list
		private void AddSortedEntry( List<CategoryNamePair> entryList,
		                             CategoryNamePair entry)
		{
			AddSortedEntry( entryList, entry, m_categoryNamePairComparer);
		}

		// add an entry if it doesn't already exist in the list
		private void AddSortedEntry<T>( List<T> entryList,
		                                T entry,
		                                IComparer<T> comparer)
		{
			// A case-insensitive match counts as existing, so the first spelling added is kept.
			int entryIndex = entryList.BinarySearch( entry, comparer);
			if (entryIndex >= 0)
				return;		// entry already exists

			// BinarySearch returns the bitwise complement of the next larger element if the specified item is NOT found in the list
			// (so we undo the bitwise complement to get the proper insertion index)
			entryList.Insert( ~entryIndex, entry);
		}
	}
}
