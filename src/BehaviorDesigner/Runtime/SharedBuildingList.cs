/*
 * Wraps a list of Building objects in a serializable shared variable; the implicit conversion
 * builds a new wrapper holding that list.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime
{
	[Serializable]
	public class SharedBuildingList : SharedVariable<List<Building>>
	{
		public SharedBuildingList() { }
		public static implicit operator SharedBuildingList(List<Building> value)
		{
			SharedBuildingList s = new SharedBuildingList(); s.mValue = value; return s;
		}
	}
}
