// Stand-in for the touch-input plug-in's Gesture events: there is no touch or mouse input, so they never fire.
using System;
using UnityEngine;

public static class Gesture
{
#pragma warning disable 67
	public static event Action<Vector2> onMouse1E;
	public static event Action<Vector2> onTouchE;
#pragma warning restore 67
}
