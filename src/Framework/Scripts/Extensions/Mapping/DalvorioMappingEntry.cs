/*
 * Holds a description and criteria list; ResetToDefaultValue is empty here.
 */
using UnityEngine;
using System;

[Serializable]
public class DalvorioMappingEntry
{
	public string m_description;
	public Dalvorio.DalvorioCriteriaList m_criteriaList;

	public virtual void ResetToDefaultValue()
	{
	}
}
