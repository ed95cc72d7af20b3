using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DalvorioGeometryMapping : DalvorioMapping<DalvorioGeometryMappingEntry>
{
	public enum ScalingMode
	{
		None = 0,
		XAxis,
		YAxis,
		ZAxis,
		MostConstrained
	}
	
	public enum AlignmentY
	{
		None = 0,
		Top,
		Center,
		Bottom
	}
	
	/// <summary>
	/// One pending replacement per element id: the chosen entry, the first proxy seen, and the
	/// union of mesh bounds from every proxy sharing that id.
	/// </summary>
	public class ReplacementInfo
	{
		public DalvorioGeometryMappingEntry m_entry;
		public DalvorioElementProxy m_element;
		public Bounds? m_bounds;
		
		public ReplacementInfo(DalvorioGeometryMappingEntry entry, DalvorioElementProxy element)
		{
			m_entry = entry;
			m_element = element;
			// Bounds must be read before the meshes are deleted, since EncapsulateBounds only
			// looks at children carrying DalvorioElementMesh.
			EncapsulateBounds(m_element);
			DeleteChildMeshes();
		}
		
		void DeleteChildMeshes()
		{
			// Collected first and destroyed afterwards so destruction does not shift child indices
			// during the loop.
			List<DalvorioElementMesh> meshesToDestroy = new List<DalvorioElementMesh>();
			
			// Build a list of GameObjects to destroy
			for(int x = 0, numChildren = m_element.transform.childCount; x < numChildren; ++x)
			{
				DalvorioElementMesh currentMesh = m_element.transform.GetChild(x).GetComponent<DalvorioElementMesh>();
				if(null != currentMesh)
					meshesToDestroy.Add(currentMesh);
			}
			
			// Destroy meshes that were collected
			for(int x = 0; x < meshesToDestroy.Count; ++x)
				GameObject.DestroyImmediate(meshesToDestroy[x].gameObject);
		}
		
		public void EncapsulateBounds(DalvorioElementProxy element)
		{
			// Go through all of the children of the element's game object
			for(int i = 0, numChildren = element.transform.childCount; i < numChildren; ++i)
			{
				Transform currentTransform = element.transform.GetChild(i);
				if(null == currentTransform.GetComponent<DalvorioElementMesh>())
					continue;

				// Every child with DalvorioElementMesh must also have a MeshRenderer, or this
				// throws. Renderer bounds are in world space.
				Bounds currentBounds = currentTransform.GetComponent<MeshRenderer>().bounds;
				
				// First bounds
				if(false == m_bounds.HasValue)
				{
					m_bounds = currentBounds;
				}
				// All subsequent bounds getting encapsulated
				else
				{
					Bounds tempBounds = m_bounds.Value;
					tempBounds.Encapsulate(currentBounds);
					m_bounds = tempBounds;
				}
			}
		}
	}
	
	/// <summary>
	/// Keyed by element id, so several proxies with one id produce a single replacement. Both
	/// fields exist only during FindAndReplaceGeometry.
	/// </summary>
	private Dictionary<long, ReplacementInfo> m_matchingElements;
	private List<DalvorioElementProxy> m_duplicateElementsToDelete;
	
	/// <summary>
	/// Three passes: collect matches (which deletes their meshes), place one replacement per
	/// element id, then destroy the extra proxies that shared an id.
	/// </summary>
	public void FindAndReplaceGeometry(DalvorioFileProxy fileProxy)
	{
		// Clear dictionary of matching elements
		m_matchingElements = new Dictionary<long, ReplacementInfo>();
		m_duplicateElementsToDelete = new List<DalvorioElementProxy>();
		
		// Find elements that should be replaced
		ApplyMappingToElements(fileProxy.transform, false);

		// Go through the matching elements and replace geometry
		foreach(ReplacementInfo replacementInfo in m_matchingElements.Values)
		{
			// This should never happen
			if(false == replacementInfo.m_bounds.HasValue)
				continue;
			
			Quaternion randomRotation = Quaternion.identity;
			if(replacementInfo.m_entry.m_randomizeYRotation)
				randomRotation = Quaternion.AngleAxis(Random.Range(0.0f, 360.0f), Vector3.up);

			// Instantiate a replacmenet object
			int selectedObjectIndex = Random.Range(0, replacementInfo.m_entry.m_gameObjects.Count);
			// Spawned at the center of the original bounds. The int Random.Range excludes its
			// upper bound, so any listed object can be picked.
			GameObject replacementInstance = InstantiateClone(replacementInfo.m_entry.m_gameObjects[selectedObjectIndex], replacementInfo.m_bounds.Value.center, randomRotation);

			// Get initial bounds of the replacement object
			Bounds? replacementObjectBounds = GetReplacementObjectBounds(replacementInstance);
			// Without a MeshRenderer the replacement keeps its prefab scale and its centered
			// position. Bounds are measured again after scaling because alignment needs the scaled
			// extents.
			if (replacementObjectBounds.HasValue)
			{
				// Resize
				ScaleObject(replacementInstance, replacementObjectBounds.Value, replacementInfo.m_bounds.Value, replacementInfo.m_entry.m_scalingMode);

				// Align
				AlignObject(replacementInstance, GetReplacementObjectBounds(replacementInstance).Value, replacementInfo.m_bounds.Value, replacementInfo.m_entry.m_alignmentY);
			}

			// Send a message to update layer, etc.
			replacementInstance.SendMessage("OnReplacingGeometry", replacementInfo, SendMessageOptions.DontRequireReceiver);
			
			// Parent the instance
			replacementInstance.transform.SetParent(replacementInfo.m_element.transform, true);
		}
		
		// Delete geometry for duplicate matching elements
		foreach(DalvorioElementProxy element in m_duplicateElementsToDelete)
		{
			// Destroyed only after parenting, because replacements hang under the first proxy for
			// each id, never under these duplicates.
			GameObject.DestroyImmediate(element.gameObject);
		}
		
		m_matchingElements = null;
		m_duplicateElementsToDelete = null;
	}

	/// <summary>
	/// Gets the bounds of the target object and its children
	/// </summary>
	/// <returns>If successful, the bounds of all renderers on or below 'obj', otherwise null</returns>
	private Bounds? GetReplacementObjectBounds(GameObject obj)
	{
		// Get all MeshRenderers (including inactive ones)
		MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>( includeInactive: true );
		// No renderers means there is nothing to fit against, so the caller skips scaling and
		// alignment.
		if(null == renderers || 0 == renderers.Length)
			return null;

		// Start with first set of bounds
		Bounds bounds = renderers[0].bounds;

		// Encapsulate subsequent bounds
		for(int i = 1, count = renderers.Length; i < count; ++i)
			bounds.Encapsulate( renderers[i].bounds );

		return bounds;
	}

	/// <summary>
	/// Scales the object.
	/// </summary>
	private void ScaleObject(GameObject targetObject, Bounds targetBounds, Bounds referenceBounds, ScalingMode scalingMode)
	{
		if(ScalingMode.None == scalingMode)
			return;

		Vector3 newScale = targetObject.transform.localScale;

		// Original size over replacement size per axis. Example: original 2 wide and replacement 4
		// wide gives x = 0.5. A zero-size axis gives an infinite or NaN ratio.
		Vector3 ratio = new Vector3(
			referenceBounds.size.x / targetBounds.size.x,
			referenceBounds.size.y / targetBounds.size.y,
			referenceBounds.size.z / targetBounds.size.z);

		// Scaling is always uniform: one ratio multiplies all three axes.
		switch( scalingMode )
		{
			case ScalingMode.XAxis:
				newScale *= ratio.x;
				break;
			case ScalingMode.YAxis:
				newScale *= ratio.y;
				break;
			case ScalingMode.ZAxis:
				newScale *= ratio.z;
				break;
			// The smallest ratio keeps the replacement within the original on every axis. Example:
			// ratios 0.5, 2 and 1 give 0.5.
			case ScalingMode.MostConstrained:
				float minXY = Mathf.Min(ratio.x, ratio.y);
				newScale *= Mathf.Min(minXY, ratio.z);
				break;
		}

		targetObject.transform.localScale = newScale;
	}

	/// <summary>
	/// Aligns the object.
	/// </summary>
	private void AlignObject(GameObject targetObject, Bounds targetBounds, Bounds referenceBounds, AlignmentY alignmentY)
	{
		if(AlignmentY.None == alignmentY)
			return;

		Vector3 newPos = targetObject.transform.position;

		// Only y moves. Example: for Top, with the replacement top at 5 and the original top at 3,
		// it moves down by 2.
		if (alignmentY == AlignmentY.Center)
		{
			newPos.y -= targetBounds.center.y - referenceBounds.center.y;
		}
		else if (alignmentY == AlignmentY.Top)
		{
			newPos.y -= targetBounds.max.y - referenceBounds.max.y;
		}
		else if (alignmentY == AlignmentY.Bottom)
		{
			newPos.y -= targetBounds.min.y - referenceBounds.min.y;
		}
		
		targetObject.transform.position = newPos;
	}

	/// <summary>
	/// Wrapper around Instantiate.
	/// </summary>
	private GameObject InstantiateClone(GameObject obj, Vector3 position, Quaternion rotation)
	{
		return GameObject.Instantiate(obj, position, rotation);
	}
	
	// override base class, which is a no-op
	protected override void ApplyMappingToElement( GameObject elementObj,
	                                               int criteriaIndex,
	                                               object data)
	{
		// 'data' should be a List<DalvorioGeometryMappingEntry>
		List<DalvorioGeometryMappingEntry> entryList = (List<DalvorioGeometryMappingEntry>)data;

		// Only elements with a DalvorioElementProxy are replaced. Other matches are ignored.
		DalvorioElementProxy elementProxy = elementObj.GetComponent<DalvorioElementProxy>();
		if (null == elementProxy)
			return;
		
		// criteriaIndex lines up with the entry list because BuildCriteriaList adds the criteria
		// in entry order.
		DalvorioGeometryMappingEntry mappingEntry = entryList[criteriaIndex];
		// Invalid entries are skipped with a warning, and the element's meshes stay in place.
		if (false == mappingEntry.HasValidReplacementObjects())
		{
			Dalvorio.DalvorioLogger.Warning("Ignoring invalid Geometry Mapping entry. Either a GameObject is missing or there are no GameObjects specified.");
			return;
		}
		
		// A later proxy with the same id adds its bounds to the first one and is destroyed after
		// replacement.
		ReplacementInfo existingInfo;
		// Add geometry to the replacement list
		if(m_matchingElements.TryGetValue(elementProxy.m_elementId, out existingInfo))
		{
			// The match was for a different entry...
			if (existingInfo.m_entry != mappingEntry)
			{
				// The entry recorded first is kept. The conflicting one only produces this
				// warning.
				Dalvorio.DalvorioLogger.Warning("Element " + elementProxy.m_elementId + " was a match for at least two conflicting geometry mapping entries.");
			}
			// We should keep track of the overall bounds
			existingInfo.EncapsulateBounds(elementProxy);
			// Delete child geometry that we won't use
			m_duplicateElementsToDelete.Add(elementProxy);
		}
		else
		{
			// Constructing the info deletes this proxy's child meshes immediately.
			m_matchingElements.Add(elementProxy.m_elementId, new ReplacementInfo(mappingEntry, elementProxy));
		}
	}
}
