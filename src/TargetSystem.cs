/*
 * Hit points for barrages: spreads a number of impact locations around a target, inside the spread
 * radius. The returned transforms are pooled markers and are reused by the next call.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TargetSystem
{
	static readonly List<Transform> _markers = new List<Transform>();

	public static List<Transform> GetTargetSpreadLocations(Vector3 target, float range, float spreadRange, int count)
	{
		List<Transform> locations = new List<Transform>(count);
		for (int i = 0; i < count; i++)
		{
			if (i >= _markers.Count || _markers[i] == null)
			{
				GameObject marker = new GameObject("TargetSpreadLocation");
				Object.DontDestroyOnLoad(marker);
				if (i >= _markers.Count) _markers.Add(marker.transform);
				else _markers[i] = marker.transform;
			}
			Vector2 offset = Random.insideUnitCircle * spreadRange;
			Vector3 position = new Vector3(target.x + offset.x, target.y, target.z + offset.y);
			ToolKit.DropToGround(ref position, 100f, 0f);
			_markers[i].position = position;
			locations.Add(_markers[i]);
		}
		return locations;
	}
}
