using UnityEngine;

namespace Dalvorio
{
	/// <summary>
	/// Shows a row of inspector buttons; each label's button calls the method of the same index on the component.
	/// </summary>
	public class MCEButtonAttribute : PropertyAttribute
	{
		public readonly string[] m_labels;
		public readonly string[] m_methodNames;
		public float width;
		public bool spaceBefore;
		public bool spaceAfter;
		public bool rowStart;
		public bool rowEnd;

		public MCEButtonAttribute( string[] labels, string[] methodNames )
		{
			m_labels = labels;
			m_methodNames = methodNames;
		}
	}
}
