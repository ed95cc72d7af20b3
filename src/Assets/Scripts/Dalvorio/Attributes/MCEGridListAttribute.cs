using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// Shows a list of strings in the inspector as a grid.
	/// </summary>
	public class MCEGridListAttribute : PropertyAttribute
	{
	}
}
