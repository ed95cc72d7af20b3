using UnityEngine;

namespace Dalvorio
{
	public class DalvorioStaticFlagsUtility
	{
		public static DalvorioStaticFlags Everything
		{
			get { return (DalvorioStaticFlags) default(int); }
		}
		
		public static DalvorioStaticFlags Default
		{
			get { return default(DalvorioStaticFlags); }
		}
	}
}
