/*
 * Assigns one entry's material to an element's mesh children. The data argument is cast to the
 * entry list and criteriaIndex picks the entry. Each direct child carrying both
 * DalvorioElementMesh and MeshRenderer gets that material; other children and deeper descendants
 * are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DalvorioMaterialMapping : DalvorioMapping<DalvorioMaterialMappingEntry> {
	protected override void ApplyMappingToElement(GameObject elementObj, int criteriaIndex, System.Object data) {
		var entries = (List<DalvorioMaterialMappingEntry>)data;
		var material = entries[criteriaIndex].m_material;

		var elementTform = elementObj.transform;
		for (int j = 0, jEnd = elementTform.childCount; j < jEnd; j++) {
			var meshTform = elementTform.GetChild(j);
			var dalvorioMesh = meshTform.GetComponent<DalvorioElementMesh>();
			if(null == dalvorioMesh) {
				continue;
			}

			var meshRenderer = dalvorioMesh.GetComponent<MeshRenderer>();
			if(null == meshRenderer) {
				continue;
			}

			meshRenderer.material = material;
		}
	}
}
