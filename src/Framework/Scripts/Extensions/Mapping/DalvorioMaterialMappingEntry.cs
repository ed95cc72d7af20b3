/*
 * Mapping entry that carries the one material DalvorioMaterialMapping assigns.
 */
using UnityEngine;
using System;

[System.Serializable]
public class DalvorioMaterialMappingEntry : DalvorioMappingEntry {
	public Material m_material;
}
