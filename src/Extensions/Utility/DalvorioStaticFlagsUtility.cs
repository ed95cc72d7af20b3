/*
 * Everything sets every bit via ~0; Default is the all-clear zero value.
 */
using UnityEngine;

namespace Dalvorio
{
	public class DalvorioStaticFlagsUtility
	{
		public static DalvorioStaticFlags Everything
		{
			get { return (DalvorioStaticFlags) ~0; }
		}
		
		public static DalvorioStaticFlags Default
		{
			get { return default(DalvorioStaticFlags); }
		}
	}
}
