using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dalvorio
{
	/// <summary>
	/// Kept sorted by name, ignoring case, so Get(string) can use a binary search. Category plays
	/// no part in ordering or lookup.
	/// </summary>
	[Serializable]
	public class DalvorioItemPropertyList
	{
		[Serializable]
		public class DalvorioItemProperty
		{
			[SerializeField] protected string m_category;
			[SerializeField] protected string m_name;
			[SerializeField] protected string m_value;

			public DalvorioItemProperty(string category,
			                        string name,
			                        string value)
			{
				m_category = category;
				m_name = name;
				m_value = value;
			}

			public string Category { get { return m_category; } }
			public string Name { get { return m_name; } }
			public string Value { get { return m_value; } }
		}

		/// <summary>
		/// Reused probe for lookups. The comparer reads only its name.
		/// </summary>
		private class DummyProperty : DalvorioItemProperty
		{
			public DummyProperty() : base(null, null, null)
			{}

			public void SetName( string propertyName)
			{
				m_name = propertyName;
			}
		}

		private class PropertyNameComparer : IComparer<DalvorioItemProperty>
		{
			// compare to sort by case invariant property names
			public int Compare( DalvorioItemProperty property1,
			                    DalvorioItemProperty property2)
			{
				// Invariant culture, ignoring case: "Width" and "width" compare equal.
				return StringComparer.InvariantCultureIgnoreCase.Compare( property1.Name, property2.Name);
			}
		}

		// member data
		[SerializeField] private List<DalvorioItemProperty> m_properties = new List<DalvorioItemProperty>();

		// comparer for use with BinarySearch
		private PropertyNameComparer m_propertyComparer  = new PropertyNameComparer();

		// dummy instance for search queries
		private DummyProperty m_dummyProperty = new DummyProperty();

		public DalvorioItemPropertyList()
		{}

		// Add the specified property
		public void AddProperty( string category,
		                         string name,
		                         string value)
		{
			DalvorioItemProperty newProperty = new DalvorioItemProperty( category, name, value);

			// Duplicates are allowed: a found index inserts next to the match, so Get(string) may
			// return any one of several same-named properties.
			int propertyIndex = m_properties.BinarySearch( newProperty, m_propertyComparer);
			if ( propertyIndex < 0)
				propertyIndex = ~propertyIndex;

			m_properties.Insert( propertyIndex, newProperty);
		}

		public int Count { get { return m_properties.Count; } }

		public DalvorioItemProperty Get( int index)
		{
			// An out-of-range index returns null instead of throwing.
			if ( (index < 0) || (index >= Count))
				return null;

			return m_properties[index];
		}

		public DalvorioItemProperty Get( string propertyName)
		{
			// construct a dummy item property so we can use BinarySearch
			// (we use BinarySearch because it runs in logN time, which is faster than iterating over the list)
			m_dummyProperty.SetName( propertyName);

			// determine the index
			int index = m_properties.BinarySearch( m_dummyProperty, m_propertyComparer);
			if (index >= 0)
			{
				return m_properties[index];
			}
			else
			{
				// no property found
				return null;
			}
		}

		// remove all properties from the list
		public void Clear()
		{
			m_properties.Clear();
		}
	}
}
