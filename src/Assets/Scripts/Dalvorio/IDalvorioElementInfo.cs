using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// The properties of an imported element (or group of elements) that criteria and mappings match against.
	/// </summary>
	public interface IDalvorioElementInfo
	{
		bool SupportsCriteriaType( DalvorioCriteria.CriteriaType criteriaType );

		string ItemDescription { get; }

		string Level { get; }

		Color32 Color { get; }

		DalvorioItemPropertyList ItemPropertyList { get; }

		DalvorioProvenanceInfo Provenance { get; }

		string ItemClass { get; }

		string CellName { get; }
	}
}
