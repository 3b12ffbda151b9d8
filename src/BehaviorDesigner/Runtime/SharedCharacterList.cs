/*
 * Wraps a list of Character objects in a serializable shared variable; the implicit conversion
 * builds a new wrapper holding that list.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime
{
	[Serializable]
	public class SharedCharacterList : SharedVariable<List<Character>>
	{
		public SharedCharacterList() { }
		public static implicit operator SharedCharacterList(List<Character> value)
		{
			SharedCharacterList s = new SharedCharacterList(); s.mValue = value; return s;
		}
	}
}
