/*
 * Pairs file and element ids, compared by both.
 */
using UnityEngine;

namespace Dalvorio
{
	[System.Serializable]
	public struct DalvorioProvenanceInfo
	{
		public long m_fileId;
		public long m_elementId;
		
		public DalvorioProvenanceInfo( long fileId, long elementId)
		{
			m_fileId = fileId;
			m_elementId = elementId;
		}
		
		public override bool Equals(System.Object obj)
		{
			DalvorioProvenanceInfo other = (DalvorioProvenanceInfo) obj;
			return ( (other.m_fileId == m_fileId) && (other.m_elementId == m_elementId) );
		}
		
		public override int GetHashCode()
		{
			// XOR lets swapped ids, e.g. (1,2) and (2,1), share a hash; Equals still separates
			// them.
			return m_fileId.GetHashCode() ^ m_elementId.GetHashCode();
		}
	}
}
