using System.Collections.Generic;
using System.Linq;
using Dalvorio;
using UnityEngine;

/// <summary>
/// Stores a set of clash results, each of which names the two elements that clash, and moves a camera
/// so that it looks at the elements of the currently selected clash.
/// </summary>
public class DalvorioClashResults : MonoBehaviour
{
	/// <summary>
	/// Serializable class that represents each entry in the clash results
	/// </summary>
	[System.Serializable]
	public class DalvorioClashResultsEntry
	{
		/// <summary>
		/// -1 marks an unset ID. ZoomToCurrentClash refuses any entry where either side is still
		/// -1.
		/// </summary>
		public long m_elementIdA = -1;
		public long m_elementIdB = -1;
		
		/// <summary>
		/// The item description of the first clashing element
		/// </summary>
		public string m_elementLabelA;
		
		public string m_elementLabelB;
	}

	/// <summary>
	/// The manager corresponding to the file that we are viewing
	/// </summary>
	public DalvorioFileProxy m_fileProxy;

	/// <summary>
	/// The camera to move when we zoom to a clash
	/// </summary>
	public Transform m_cameraTransform;
	
	/// <summary>
	/// The Job Name for the set of Clash Results
	/// </summary>
	public string m_jobName;

	/// <summary>
	/// Status of the set of clash results
	/// </summary>
	public string m_status;

	/// <summary>
	/// The number of clashes within the set of clash results
	/// </summary>
	public int m_numberOfClashes;

	/// <summary>
	/// The start time of the set of clash results in UTC format
	/// </summary>
	public string m_startTime;

	/// <summary>
	/// The end time of the set of clash results in UTC format
	/// </summary>
	public string m_endTime;
	
	/// <summary>
	/// List of all clash results entries
	/// </summary>
	[HideInInspector]
	public List<DalvorioClashResultsEntry> m_entries;
	
	/// <summary>
	/// The current clash the camera is focused on 
	/// </summary>
	[HideInInspector]
	public int m_currentClashIndex;

	/// <summary>
	/// Move the camera to the currently selected clash
	/// </summary>
	public void ZoomToCurrentClash()
	{
		if( null == m_fileProxy )
		{
			DalvorioLogger.Error( "Failed to zoom to current clash - need to set a valid Dalvorio File Proxy." );
			return;
		}
		
		if(null == m_cameraTransform)
		{
			DalvorioLogger.Error( "Failed to zoom to current clash - need to set a valid camera transform." );
			return;
		}

		if(null == m_entries  ||  0 == m_entries.Count  )
		{
			DalvorioLogger.Error( "Failed to zoom to current clash - there are no clash result entries." );
			return;
		}

		// m_currentClashIndex must lie in 0..Count-1. Only an empty or null list is checked above.
		var clashEntry = m_entries[m_currentClashIndex];
		if(-1 == clashEntry.m_elementIdA  ||  -1 == clashEntry.m_elementIdB)
		{
			DalvorioLogger.Error( "Failed to zoom to current clash - clash entry has invalid values for Element ID A and/or B." );
			return;
		}

		// The search matches on description: label A OR label B. Other elements can share those
		// labels, so SaveMatchingElements keeps only the two IDs of this entry.
		var criteriaList = new DalvorioCriteriaList();

		criteriaList.Add( new DalvorioCriteria( DalvorioCriteria.CriteriaType.ItemDescription, DalvorioCriteria.ComparisonType.IsEqualTo, clashEntry.m_elementLabelA ) );
		criteriaList.Add( new DalvorioCriteria( DalvorioCriteria.CriteriaType.OR ) );
		criteriaList.Add( new DalvorioCriteria( DalvorioCriteria.CriteriaType.ItemDescription, DalvorioCriteria.ComparisonType.IsEqualTo, clashEntry.m_elementLabelB ) );

		var info = new DalvorioClashResultsSearchInfo( clashEntry );
		DalvorioUtility.VisitElements( m_fileProxy.transform, false, criteriaList, SaveMatchingElements, info );

		Vector3 centroid;
		var matchingElementCount = info.m_matchingElements.Count;

		switch (matchingElementCount)
		{
			case 0:
				DalvorioLogger.Error( "Failed to zoom to current clash - could not locate elements described by clash entry." );
				return;
		
			case 1:
				centroid = info.m_matchingElements[0].transform.position;
				break;

			// With more than two matches, only the first two are used. For example, matches at
			// (0,0,0) and (4,2,0) give the midpoint (2,1,0).
			default:
				centroid = Vector3.Lerp( info.m_matchingElements[0].transform.position, info.m_matchingElements[1].transform.position, 0.5f );
				break;
		}

		// Vector3.back is (0,0,-1), so the camera sits one unit along +Z from the centroid;
		// (2,1,0) gives (2,1,1). LookAt then turns it to face the centroid.
		m_cameraTransform.position = centroid - Vector3.back; //By default GameObjects are pointing towards the positive Z axis
		m_cameraTransform.LookAt( centroid );
	}
	
	/// <summary>
	/// Carries the clash entry into the visitor callback and collects matches across calls.
	/// </summary>
	public class DalvorioClashResultsSearchInfo
	{
		public DalvorioClashResultsSearchInfo( DalvorioClashResultsEntry clashEntry )
		{
			m_clashEntry = clashEntry;
			m_matchingElements = new List<GameObject>();
		}

		public DalvorioClashResultsEntry m_clashEntry;
		public List<GameObject> m_matchingElements;
	}
	
	/// <summary>
	/// Visitor callback. Every visited match must carry an IDalvorioElementInfo component, because
	/// its provenance ID is read without a null check.
	/// </summary>
	private static void SaveMatchingElements( GameObject match, object searchInfoObj )
	{
		var searchInfo = (DalvorioClashResultsSearchInfo)searchInfoObj;

		var elementInfo = match.GetComponent<IDalvorioElementInfo>();
		var elementId = elementInfo.Provenance.m_elementId;

		if( searchInfo.m_clashEntry.m_elementIdA == elementId  ||  searchInfo.m_clashEntry.m_elementIdB == elementId)
		{
			searchInfo.m_matchingElements.Add( match );
		}
	}
}
