/*
 * Vector3 helpers used by the steering code: cap a vector's length, or set it.
 */
using UnityEngine;

public static class VectorExtensions
{
	/// <summary>
	/// Returns the vector shortened to max when it is longer; shorter vectors are returned as they are.
	/// </summary>
	public static Vector3 Limit(this Vector3 v, float max)
	{
		return v.sqrMagnitude > max * max ? v.normalized * max : v;
	}

	/// <summary>
	/// Same direction, given length. A zero vector stays zero.
	/// </summary>
	public static Vector3 SetLength(this Vector3 v, float length)
	{
		return v.normalized * length;
	}
}
