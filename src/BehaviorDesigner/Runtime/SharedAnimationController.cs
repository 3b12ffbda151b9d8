/*
 * Wraps an Animator in a serializable shared variable, with an implicit conversion that builds a
 * new wrapper around the given Animator.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime
{
	[Serializable]
	public class SharedAnimationController : SharedVariable<Animator>
	{
		public SharedAnimationController() { }
		public static implicit operator SharedAnimationController(Animator value)
		{
			SharedAnimationController s = new SharedAnimationController(); s.mValue = value; return s;
		}
	}
}
