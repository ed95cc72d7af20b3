/*
 * ScriptableObject asset holding a list of DalvorioSavedCriteria assets.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DalvorioProjectSettings : ScriptableObject {
	public List<DalvorioSavedCriteria> m_activeSavedCriteria;
}
