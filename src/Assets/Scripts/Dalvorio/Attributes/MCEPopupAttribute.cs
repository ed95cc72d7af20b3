using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// Shows an int field in the inspector as a popup of the entries of the named list field.
	/// </summary>
	public class MCEPopupAttribute : PropertyAttribute
	{
		public readonly string m_listFieldName;
		public string label;
		public string callback;

		public MCEPopupAttribute( string listFieldName )
		{
			m_listFieldName = listFieldName;
		}
	}
}
