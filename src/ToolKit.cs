/*
 * Static helpers shared by the scripts: null-safe activation, enum parsing, flat distances and
 * angles, ground tracing, screen projection, time formatting, and Animator/Transform extensions.
 */
using System;
using System.Text;
using UnityEngine;

public static class ToolKit
{
	const float GROUND_TRACE_LENGTH = 1000f;

	public static void SetActive(GameObject go, bool active)
	{
		if (go != null && go.activeSelf != active)
			go.SetActive(active);
	}

	public static void SetActive(Component c, bool active)
	{
		if (c != null)
			SetActive(c.gameObject, active);
	}

	/// <summary>
	/// Sets the trigger only on an animator that exists and runs (the engine would only warn
	/// otherwise); the same for the Bool and Float setters below.
	/// </summary>
	public static void TrySetTrigger(this Animator animator, string name)
	{
		if (animator != null && animator.isActiveAndEnabled)
			animator.SetTrigger(name);
	}

	public static void TrySetBool(this Animator animator, string name, bool value)
	{
		if (animator != null && animator.isActiveAndEnabled)
			animator.SetBool(name, value);
	}

	public static void TrySetFloat(this Animator animator, string name, float value)
	{
		if (animator != null && animator.isActiveAndEnabled)
			animator.SetFloat(name, value);
	}

	/// <summary>
	/// Puts the transform at its parent's origin, unrotated and unscaled.
	/// </summary>
	public static void ResetLocal(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The first descendant with that name at any depth (depth-first), or null.
	/// </summary>
	public static Transform FindChildByName(this Transform transform, string name)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.name == name) return child;
			Transform found = child.FindChildByName(name);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// Leaves value untouched and returns false when the text names no member of T.
	/// </summary>
	public static bool TryParseEnum<T>(ref T value, string text) where T : struct
	{
		T parsed;
		if (string.IsNullOrEmpty(text) || !Enum.TryParse(text, out parsed) || !Enum.IsDefined(typeof(T), parsed))
			return false;
		value = parsed;
		return true;
	}

	/// <summary>
	/// Distance on the ground plane; heights are ignored.
	/// </summary>
	public static float Distance2D(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return Mathf.Sqrt(dx * dx + dz * dz);
	}

	/// <summary>
	/// Unsigned angle in degrees between the two directions on the ground plane.
	/// </summary>
	public static float Angle(Vector3 from, Vector3 to)
	{
		from.y = 0f;
		to.y = 0f;
		return Vector3.Angle(from, to);
	}

	/// <summary>
	/// Normally distributed random number (Box-Muller).
	/// </summary>
	public static float GaussianRandom(float mean, float standardDeviation)
	{
		float u1 = 1f - UnityEngine.Random.value;
		float u2 = UnityEngine.Random.value;
		float n = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
		return mean + standardDeviation * n;
	}

	/// <summary>
	/// Casts down from height above the point; on a hit the point is put on the ground, raised by
	/// offset. Without ground the point is left as it was.
	/// </summary>
	public static void DropToGround(ref Vector3 position, float height, float offset)
	{
		RaycastHit hit;
		if (Physics.Raycast(new Ray(position + Vector3.up * height, Vector3.down), out hit, height * 2f))
			position = hit.point + Vector3.up * offset;
	}

	public static bool TraceGround(Ray ray, ref RaycastHit hit)
	{
		return Physics.Raycast(ray, out hit, GROUND_TRACE_LENGTH);
	}

	public static Vector3 GetPositionOnScreen(Vector3 worldPosition)
	{
		return GetPositionOnScreenWithWantedCamera(worldPosition, Camera.main);
	}

	public static Vector3 GetPositionOnScreenWithWantedCamera(Vector3 worldPosition, Camera camera)
	{
		if (camera == null) return Vector3.zero;
		return camera.WorldToScreenPoint(worldPosition);
	}

	/// <summary>
	/// Appends the largest non-zero units first, at most maxParts of them: "2d 5h 3m" for 3 parts.
	/// A span at or below zero gives "0s".
	/// </summary>
	public static void TimeLeftToString(TimeSpan time, ref StringBuilder sb, int maxParts)
	{
		if (sb == null) sb = new StringBuilder();
		if (time.Ticks <= 0)
		{
			sb.Append("0s");
			return;
		}
		int[] values = { time.Days, time.Hours, time.Minutes, time.Seconds };
		string[] units = { "d", "h", "m", "s" };
		int parts = 0;
		for (int i = 0; i < values.Length && parts < maxParts; i++)
		{
			if (values[i] == 0 && parts == 0) continue;
			if (parts > 0) sb.Append(' ');
			sb.Append(values[i]).Append(units[i]);
			parts++;
		}
	}

	/// <summary>
	/// Keeps the object across scene loads and tags it with the DontDestroyOnLoad component, which
	/// is how a restart finds the objects to destroy.
	/// </summary>
	public static void DontDestroyOnLoad(GameObject go)
	{
		if (go == null) return;
		if (go.transform.parent != null) go.transform.SetParent(null);
		UnityEngine.Object.DontDestroyOnLoad(go);
		if (go.GetComponent<global::DontDestroyOnLoad>() == null)
			go.AddComponent<global::DontDestroyOnLoad>();
	}

	/// <summary>
	/// Stops every running tween before a restart tears the scenes down.
	/// </summary>
	public static void ClearAllAnimations()
	{
		DG.Tweening.DOTween.KillAll();
	}
}
