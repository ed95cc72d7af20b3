using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// A collection of DalvorioCriteria objects that combine together logically (all criteria objects AND together, unless
	/// separated by an DalvorioCriteria.CriteriaType.OR).
	/// </summary>
	[System.Serializable]
	public class DalvorioCriteriaList : ICollection<DalvorioCriteria>, IList<DalvorioCriteria>
	{
		[DalvorioCriteria]
		[SerializeField]
		private List<DalvorioCriteria> m_criteriaList;

		[SerializeField]
		public string m_savedPath;

		public DalvorioCriteriaList()
		{
			m_criteriaList = new List<DalvorioCriteria>( );
		}

		/// <summary>
		/// Builds a new list on each access, so a caller can edit the result without affecting
		/// other callers.
		/// </summary>
		public static DalvorioCriteriaList MatchAnything
		{
			get
			{
				return new DalvorioCriteriaList( ){ new DalvorioCriteria( DalvorioCriteria.CriteriaType.Anything ) };
			}
		}

		/// <summary>
		/// Each criterion is copied through DalvorioCriteria.Copy, so editing the copy's entries
		/// leaves this list unchanged.
		/// </summary>
		private DalvorioCriteriaList Copy()
		{
			var newList = new DalvorioCriteriaList();

			var count = m_criteriaList.Count;
			for ( var i = 0; i < count; i++ )
			{
				newList.m_criteriaList.Add( DalvorioCriteria.Copy( m_criteriaList[i] ) );
			}
			newList.m_savedPath = m_savedPath;

			return newList;
		}

		public static DalvorioCriteriaList Copy( DalvorioCriteriaList original )
		{
			return original == null ? null : original.Copy();
		}

		/// <summary>
		/// Evaluates an OR of AND-clauses. For example, [A, B, OR, C] matches when (A and B) or C
		/// holds. A null element or an empty list matches nothing.
		/// </summary>
		public bool MatchElement( IDalvorioElementInfo elementInfo )
		{
			if ( elementInfo == null || m_criteriaList == null || m_criteriaList.Count == 0 )
			{
				return false;
			}

			//Find each criteria clause (a section of the criteria that are joined together with ANDs) and
			//determine if any of the clauses match the element.  Clauses are separated by instances of a
			//"CriteriaType.OR" type.
			var startIndex = 0;
			int clauseStart, clauseEnd;
			while ( GetCriteriaClause( startIndex, out clauseStart, out clauseEnd ) )
			{
				if ( MatchCriteriaClause( elementInfo, clauseStart, clauseEnd ) )
				{
					return true;
				}

				// Resumes after the OR that ended the clause. clauseEnd is always greater than
				// clauseStart, so the loop always advances.
				startIndex = clauseEnd + 1;
			}

			return false;
		}

		/// <summary>
		/// Skips leading and repeated ORs to find the next clause start; clauseEnd is the next OR,
		/// or Count (exclusive). For [OR, A, B, OR, C], a search from 0 gives 1..3 and a search
		/// from 4 gives 4..5. It returns false when only ORs remain.
		/// </summary>
		private bool GetCriteriaClause( int startingSearchIndex, out int clauseStart, out int clauseEnd )
		{
			clauseStart = -1;
			clauseEnd = -1;

			var numCriteria = m_criteriaList.Count;
			var foundClauseStart = false;
			for ( var i = startingSearchIndex; i < numCriteria; i++ )
			{
				if ( m_criteriaList[i].m_criteriaType != DalvorioCriteria.CriteriaType.OR )
				{
					clauseStart = i;
					foundClauseStart = true;
					break;
				}
			}

			if ( !foundClauseStart )
			{
				return false;
			}

			for ( var i = clauseStart + 1; i < numCriteria; i++ )
			{
				if ( m_criteriaList[i].m_criteriaType == DalvorioCriteria.CriteriaType.OR )
				{
					clauseEnd = i;
					return true;
				}
			}

			clauseEnd = numCriteria;
			return true;
		}

		private bool MatchCriteriaClause( IDalvorioElementInfo elementInfo, int startIndex, int endIndex)
		{
			// An empty clause matches nothing. GetCriteriaClause never yields one, since its end
			// is always past its start.
			if ( startIndex == endIndex )
			{
				return false;
			}

			for ( var i = startIndex; i < endIndex; i++ )
			{
				var dalvorioCriteria = m_criteriaList[i];
				// The clause is an AND, so the first failing criterion ends it.
				if ( !dalvorioCriteria.MatchElement( elementInfo ) )
				{
					return false;
				}
			}
			return true;
		}

		#region Implementation of IList<DalvorioCriteria>

		/// <summary>
		/// Returns the index of a particular item, if present within the list.
		/// </summary>
		/// <param name="item">The item to return the index for</param>
		/// <returns>The index of the item within this list, or -1 if the item is not present</returns>
		public int IndexOf( DalvorioCriteria item )
		{
			return m_criteriaList.IndexOf( item );
		}

		/// <summary>
		/// Inserts an item at a particular index within the list.  Future items are moved
		/// down the list to account for this.
		/// </summary>
		/// <param name="index">The index that will be used to store the object</param>
		/// <param name="item">The item to insert into the list</param>
		public void Insert( int index, DalvorioCriteria item )
		{
			m_criteriaList.Insert( index, item );
		}

		/// <summary>
		/// Removes an item at a particular index within the list.  Future items are moved
		/// up the list to account for this.
		/// </summary>
		/// <param name="index">The index that will be removed.</param>
		public void RemoveAt( int index )
		{
			m_criteriaList.RemoveAt( index );
		}

		/// <summary>
		/// Index access for this list - set a value at a particular index, or retrieve a value set there.
		/// </summary>
		/// <param name="index">The index to set or get the value for </param>
		/// <returns>The value at the index</returns>
		public DalvorioCriteria this[int index]
		{
			get { return m_criteriaList[index]; }
			set { m_criteriaList[index] = value; }
		}

		#endregion

		#region Implementation of ICollection<DalvorioCriteria>

		/// <summary>
		/// Add an item onto the end of the list.
		/// </summary>
		/// <param name="item">The item to add</param>
		public void Add( DalvorioCriteria item )
		{
			m_criteriaList.Add( item );
		}

		/// <summary>
		/// Clear the contents of the list.
		/// </summary>
		public void Clear()
		{
			m_criteriaList.Clear();
		}

		/// <summary>
		/// Does the list contain a particular item?
		/// </summary>
		/// <param name="item">The item to search for</param>
		/// <returns>True if the item is in the list, false otherwise</returns>
		public bool Contains( DalvorioCriteria item )
		{
			return m_criteriaList.Contains( item );
		}

		/// <summary>
		/// Copies the elements of the list to an existing array.
		/// </summary>
		/// <param name="array">The array to copy to</param>
		/// <param name="arrayIndex">The index at which to start copying to</param>
		public void CopyTo( DalvorioCriteria[] array, int arrayIndex )
		{
			m_criteriaList.CopyTo( array, arrayIndex );
		}

		/// <summary>
		/// Get the number of items in the list
		/// </summary>
		public int Count
		{
			get { return m_criteriaList.Count; }
		}

		/// <summary>
		/// Is this list set as read-only?
		/// </summary>
		public bool IsReadOnly
		{
			get { return ( (ICollection<DalvorioCriteria>)m_criteriaList ).IsReadOnly; }
		}

		/// <summary>
		/// Remove an item from the list, if present.
		/// </summary>
		/// <param name="item">The item to remove</param>
		/// <returns>True if successfully removed, false otherwise.</returns>
		public bool Remove( DalvorioCriteria item )
		{
			return m_criteriaList.Remove( item );
		}

		#endregion

		#region Implementation of IEnumerable<DalvorioCriteria>

		/// <summary>
		/// Returns an IEnumerator for iterating through the list
		/// </summary>
		/// <returns>The IEnumerator</returns>
		IEnumerator<DalvorioCriteria> IEnumerable<DalvorioCriteria>.GetEnumerator()
		{
			return m_criteriaList.GetEnumerator();
		}

		#endregion

		#region Implementation of IEnumerable

		/// <summary>
		/// Returns an IEnumerator for iterating through the list
		/// </summary>
		/// <returns>The IEnumerator</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_criteriaList.GetEnumerator();
		}

		#endregion

	}

	/// <summary>
	/// A container for element search criteria.  Stores a member variable of each possible type, which is not efficient, but does make a lot of the
	/// more complex code a lot simpler.  Admittedly this also makes serialization easier, since it's just a big collection of primitives.
	/// </summary>
	[System.Serializable]
	public class DalvorioCriteria
	{
		/// <summary>
		/// The manner in which two values will be compared.  Note that not all options are valid with strings. 
		/// </summary>
		public enum ComparisonType
		{
		    IsEqualTo,
			IsNotEqualTo,
			IsLessThan,
			IsLessThanOrEqualTo,
			IsGreaterThan,
			IsGreaterThanOrEqualTo
		}

		/// <summary>
		/// The different types of criteria that can be used to search for an element
		/// </summary>
		public enum CriteriaType
		{
		    Level,
			Color,
			CellName,
			Provenance,
			ItemClass,
			ItemProperty,
			OR,
			Anything,
			ItemDescription
		}

		public CriteriaType m_criteriaType;
		public ComparisonType m_comparisonType;

		public int m_intValue;
		public long m_longValue;
		public float m_floatValue;
		public double m_doubleValue;
		public string m_stringValue;
		/// <summary>
		/// Opaque by default. Color comparison checks all four channels, so alpha must match as
		/// well.
		/// </summary>
		public Color32 m_color32Value = new Color32(0, 0, 0, 255);
		public string m_itemPropertyName;
		public DalvorioProvenanceInfo m_provenance;
		
		//We keep track of the criteria for which we cached a regex, so that we can return a cached regex as long as the string
		//to which we are comparing has not changed.
		private Regex m_regex;
		private string m_regexCachedString;

		public DalvorioCriteria()
		{
		}

		public DalvorioCriteria( CriteriaType criteriaType )
		{
			m_criteriaType = criteriaType;
		}

		private DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType ) : this(criteriaType)
		{
			m_comparisonType = comparisonType;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, int value ) : this(criteriaType, comparisonType)
		{
			m_intValue = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, long value ) : this(criteriaType, comparisonType)
		{
			m_longValue = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, float value ) : this(criteriaType, comparisonType)
		{
			m_floatValue = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, double value ) : this(criteriaType, comparisonType)
		{
			m_doubleValue = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, string value ) : this(criteriaType, comparisonType)
		{
			m_stringValue = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, Color32 value ) : this(criteriaType, comparisonType)
		{
			m_color32Value = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, DalvorioProvenanceInfo value ) : this(criteriaType, comparisonType)
		{
			m_provenance = value;
		}

		public DalvorioCriteria( CriteriaType criteriaType, ComparisonType comparisonType, string itemPropertyName, string value ) : this(criteriaType, comparisonType)
		{
			m_itemPropertyName = itemPropertyName;
			m_stringValue = value;
		}

		private DalvorioCriteria Copy()
		{
			return new DalvorioCriteria
			           {
				           m_criteriaType = m_criteriaType,
			               m_comparisonType = m_comparisonType,
			               m_intValue = m_intValue,
			               m_longValue = m_longValue,
			               m_floatValue = m_floatValue,
			               m_doubleValue = m_doubleValue,
			               m_stringValue = m_stringValue,
			               m_itemPropertyName = m_itemPropertyName,
			               m_color32Value = m_color32Value,
						   m_provenance = m_provenance
			};
		}

		public static DalvorioCriteria Copy( DalvorioCriteria original )
		{
			return original == null ? null : original.Copy();
		}

		/// <summary>
		/// Anything is tested before SupportsCriteriaType, so it matches every element. OR entries
		/// never reach this switch from DalvorioCriteriaList, because clauses exclude them.
		/// </summary>
		public bool MatchElement( IDalvorioElementInfo elementInfo )
		{
			if ( m_criteriaType == CriteriaType.Anything )
			{
				return true;
			}

			if ( !elementInfo.SupportsCriteriaType( m_criteriaType ) )
			{
				return false;
			}

			switch ( m_criteriaType )
			{
			    case CriteriaType.Level:
			        return WildcardStringComparison( elementInfo.Level, m_stringValue );
			    case CriteriaType.OR:
			        throw new ArgumentException( "\"OR\" criteria cannot be directly compared to an element" );
			    case CriteriaType.ItemProperty:
			        return ItemPropertyComparison( elementInfo.ItemPropertyList, m_itemPropertyName, m_stringValue );
			    case CriteriaType.Color:
			        return Color32Comparison( elementInfo.Color, m_color32Value );
			    case CriteriaType.Provenance:
			        return ProvenanceComparison( elementInfo.Provenance, m_provenance );
			    case CriteriaType.ItemClass:
			        return WildcardStringComparison( elementInfo.ItemClass, m_stringValue );
			    case CriteriaType.CellName:
			        return WildcardStringComparison( elementInfo.CellName, m_stringValue );
			    case CriteriaType.ItemDescription:
			        return WildcardStringComparison( elementInfo.ItemDescription, m_stringValue );
			    default:
			        throw new ArgumentException( "Unrecognized CriteriaType: " + m_criteriaType );
			}
		}

		/// <summary>
		/// Orders null before any value: null vs null gives 0, null vs value gives -1, value vs
		/// null gives 1. So two nulls count as equal.
		/// </summary>
		private bool NullComparison<T>( T propertyValue, T criteriaValue )
		{
			return GetMatchResult(
				ReferenceEquals( propertyValue, null )
					? ReferenceEquals( criteriaValue, null ) ? 0 : -1
					: 1,
				m_comparisonType );
		}

		private bool ValueComparison<T>( T propertyValue, T criteriaValue ) where T : IComparable<T>
		{
			if ( ReferenceEquals( propertyValue, null ) || ReferenceEquals( criteriaValue, null ) )
			{
				return NullComparison( propertyValue, criteriaValue );
			}
			return GetMatchResult( propertyValue.CompareTo ( criteriaValue ), m_comparisonType );
		}

		private bool StringComparison( string propertyValue, string criteriaValue )
		{
			if ( ReferenceEquals( propertyValue, null ) || ReferenceEquals( criteriaValue, null ) )
			{
				return NullComparison( propertyValue, criteriaValue );
			}

			//Special case - we can't do a normal sort of comparison on strings vs whole string equality. But whole string equality
			//is pretty useful, and we provide it as an option (IsEqualTo and IsNotEqualTo).  So handle those both separately.
			if( m_comparisonType == ComparisonType.IsEqualTo || m_comparisonType == ComparisonType.IsNotEqualTo )
			{
				// Equality ignores case under the current culture, the same rule the ordering
				// comparison below uses.
				var isEqual = propertyValue.Equals( criteriaValue, System.StringComparison.CurrentCultureIgnoreCase );
				return (m_comparisonType == ComparisonType.IsEqualTo) == isEqual;
			}

			return GetMatchResult( string.Compare( propertyValue, criteriaValue, System.StringComparison.CurrentCultureIgnoreCase ), m_comparisonType );
		}

		/// <summary>
		/// Without a '*', this falls back to StringComparison, so ordering comparisons work. With a
		/// wildcard, only IsEqualTo and IsNotEqualTo are accepted; others throw. A null element
		/// value never matches a pattern.
		/// </summary>
		private bool WildcardStringComparison( string elementValue, string criteriaValue )
		{
			UpdateRegex( criteriaValue );

			if ( m_regex == null )
			{
				return StringComparison( elementValue, criteriaValue );
			}

			var equalityResult = elementValue != null && m_regex.IsMatch( elementValue );
			return GetMatchResult( equalityResult, m_comparisonType );
		}

		private bool Color32Comparison( Color32 elementColor, Color32 criteriaColor )
		{
			return GetMatchResult( elementColor.Equals( criteriaColor ), m_comparisonType );
		}

		private bool ProvenanceComparison( DalvorioProvenanceInfo elementProvenance, DalvorioProvenanceInfo criteriaProvenance )
		{
			return GetMatchResult( elementProvenance.Equals( criteriaProvenance ), m_comparisonType );
		}

		/// <summary>
		/// A missing property counts as "not equal": IsNotEqualTo yields true and every other
		/// comparison yields false.
		/// </summary>
		private bool ItemPropertyComparison( DalvorioItemPropertyList itemPropertyList, string itemPropertyName, string criteriaValue )
		{
			var foundItemProperty = itemPropertyList.Get( itemPropertyName );

			if( foundItemProperty == null )
			{
				return m_comparisonType == ComparisonType.IsNotEqualTo;
			}
		
			return WildcardStringComparison( foundItemProperty.Value, m_stringValue );
		}

		/// <summary>
		/// Regex.Escape turns '*' into "\*", which becomes ".*"; the pattern is anchored at both
		/// ends. For example, "Wall*" becomes "^Wall.*$" and matches "wall-north" regardless of
		/// case.
		/// </summary>
		private Regex CreateRegex( string wildcardString )
		{
			const string wildcard = "\\*";
			var regexString = "^" + Regex.Escape( wildcardString ).Replace( wildcard, ".*" ) + "$";
			return new Regex( regexString, RegexOptions.IgnoreCase );
		}

		private void UpdateRegex( string str )
		{
			//Do not recompute the regex if this object has previously computed it with the same string
			if ( ReferenceEquals(m_regexCachedString, str) ) 
			{
				return;
			}

			m_regexCachedString = str;
			//We cache "null" if there is no point to computing a regex (there is no wildcard,
			//or there is no string)
			m_regex = str != null && str.Contains( "*" ) ? CreateRegex( str ) : null;
		}

		/// <summary>
		/// A boolean equality result can only answer IsEqualTo or IsNotEqualTo; ordering types
		/// throw.
		/// </summary>
		private bool GetMatchResult( bool equalityResult, ComparisonType comparisonType )
		{
			switch ( comparisonType )
			{
			    case ComparisonType.IsEqualTo:
			        return equalityResult;
			    case ComparisonType.IsNotEqualTo:
			        return !equalityResult;
			    default:
			        throw new ArgumentException( "Equality comparisons may only use == and !=, not: " + comparisonType );
			}
		}

		private bool GetMatchResult( int comparisonResult, ComparisonType comparisonType )
		{
			switch ( comparisonType )
			{
			    case ComparisonType.IsEqualTo:
			        return comparisonResult == 0;
			    case ComparisonType.IsNotEqualTo:
			        return comparisonResult != 0;
			    case ComparisonType.IsLessThan:
			        return comparisonResult < 0;
			    case ComparisonType.IsLessThanOrEqualTo:
			        return comparisonResult <= 0;
			    case ComparisonType.IsGreaterThan:
			        return comparisonResult > 0;
			    case ComparisonType.IsGreaterThanOrEqualTo:
			        return comparisonResult >= 0;
			    default:
			        throw new ArgumentException( "Unrecognized ComparisonType: " + comparisonType );
			}
		}
	}
}
