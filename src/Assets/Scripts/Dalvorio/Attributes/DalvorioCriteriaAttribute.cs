using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// Marks a list of criteria for the inspector's criteria editor.
	/// </summary>
	public class DalvorioCriteriaAttribute : PropertyAttribute
	{
	}
}
