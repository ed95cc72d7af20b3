/*
 * Holds settings for one geometry replacement: candidate objects, Y alignment, scaling mode and
 * random Y rotation, plus a check that the candidate list is usable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class DalvorioGeometryMappingEntry : DalvorioMappingEntry
{
	[Tooltip("GameObject that will replace the Element geometry, with one entry chosen randomly")]
	public List<GameObject> m_gameObjects;
	[Tooltip("Controls the alignment between the original Element geometry and replacement GameObject")]
	public DalvorioGeometryMapping.AlignmentY m_alignmentY;
	[Tooltip("Controls how the replacement GameObject is scaled relative to the original Element geometry")]
	public DalvorioGeometryMapping.ScalingMode m_scalingMode;
	[Tooltip("Controls whether the replacement GameObject will have random vertical rotation")]
	public bool m_randomizeYRotation;

	/// <summary>
	/// Returns false for an empty list or any destroyed or unassigned slot, so one bad slot rejects
	/// the entry.
	/// </summary>
	public bool HasValidReplacementObjects()
	{
		int numObjects = m_gameObjects.Count;
		if (numObjects == 0)
			return false;

		for (int index = 0 ; index < numObjects ; ++index )
		{
			if ( m_gameObjects[index] == null ) // UnityEngine.Object == checks "lifetime," i.e. NULL
				return false;
		}
		
		return true;
	}
}
