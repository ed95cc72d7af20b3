/*
 * Applies one object-options entry to an element and its direct mesh children. The data argument
 * is cast to the entry list and criteriaIndex picks the entry, and each option is applied only
 * when its override bit is set. The layer goes on the element itself and on every direct child
 * holding DalvorioElementMesh; those children also get shadow-casting and collider settings.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DalvorioObjectOptionsMapping : DalvorioMapping<DalvorioObjectOptionsMappingEntry> {
	protected override void ApplyMappingToElement(GameObject elementObj, int criteriaIndex, System.Object data) {
		var entries = (List<DalvorioObjectOptionsMappingEntry>)data;
		var entry = entries[criteriaIndex];

		if(entry.OverrideLayer) {
			elementObj.layer = (int)entry.m_layer;
		}

		for(int childTformIndex = 0; childTformIndex < elementObj.transform.childCount; childTformIndex++) {
			var meshObjChildTransform = elementObj.transform.GetChild(childTformIndex);
			var elementMesh = meshObjChildTransform.GetComponent<DalvorioElementMesh>();
			if(null != elementMesh) {
				ApplyEntryToMesh(elementMesh, entry);
			}
		}
	}

	private void ApplyEntryToMesh(DalvorioElementMesh mesh, DalvorioObjectOptionsMappingEntry entry) {
		var meshRenderer = mesh.GetComponent<MeshRenderer>();

		if(entry.OverrideLayer) {
			mesh.gameObject.layer = (int)entry.m_layer;
		}

		if(entry.OverrideCastShadows) {
			meshRenderer.shadowCastingMode = entry.m_castShadows;
		}

		if(entry.OverrideGenerateColliders) {
			// Mode values other than None, Box and Mesh change nothing.
			switch (entry.m_generateColliders) {
			case Dalvorio.ColliderGenerationMode.None:
				mesh.DestroyColliders();
				break;
			case Dalvorio.ColliderGenerationMode.Box:
				mesh.GenerateBoxCollider();
				break;
			case Dalvorio.ColliderGenerationMode.Mesh:
				mesh.GenerateMeshCollider();
				break;
			}
		}
	}
}
