// Replacement for Tacticsoft's TableView add-on's TableViewCell (see README): a reusable row of a TableView.
using UnityEngine;

namespace Tacticsoft
{
	public class TableViewCell : MonoBehaviour
	{
		// Cells with the same identifier are reused for one another after ReloadData.
		public virtual string reuseIdentifier { get { return GetType().Name; } }
	}
}
