/*
 * Draws straight lines with Unity's immediate-mode GUI by rotating and stretching a one-pixel
 * texture, so calls belong inside OnGUI. Overloads fill in GUI.contentColor and width 1 where
 * these are omitted, and all lead to the Vector2 version. The Camera version projects world points
 * first; the Rect version draws the rect's diagonal.
 */
using UnityEngine;

public class Drawing
{
	static Texture2D lineTex;
	
	public static Texture2D LineTex {
		get {
			// Created on first use and reused afterwards; it is white so that GUI.color alone sets
			// the line color.
			if (!lineTex) {
				lineTex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
				lineTex.SetPixel (0, 0, Color.white);
				lineTex.Apply ();
			}
			return lineTex;
		}
	}
	
	public static void DrawLine (Camera cam, Vector3 pointA, Vector3 pointB)
	{
		DrawLine (cam, pointA, pointB, GUI.contentColor, 1.0f);
	}
	
	public static void DrawLine (Camera cam, Vector3 pointA, Vector3 pointB, Color color)
	{
		DrawLine (cam, pointA, pointB, color, 1.0f);
	}
	
	public static void DrawLine (Camera cam, Vector3 pointA, Vector3 pointB, float width)
	{
		DrawLine (cam, pointA, pointB, GUI.contentColor, width);
	}
	
	public static void DrawLine (Camera cam, Vector3 pointA, Vector3 pointB, Color color, float width)
	{
		
		Vector3 screenPointA = cam.WorldToScreenPoint (pointA);
		Vector3 screenPointB = cam.WorldToScreenPoint (pointB);
		
		// Screen coordinates grow upward from the bottom, but GUI coordinates grow downward from
		// the top, so y is mirrored against the screen height.
		screenPointA.y = Screen.height - screenPointA.y;
		screenPointB.y = Screen.height - screenPointB.y;
		
		DrawLine (new Vector2 (screenPointA.x, screenPointA.y), new Vector2 (screenPointB.x, screenPointB.y), color, width);
	}

	public static void DrawLine (Rect rect)
	{
		DrawLine (rect, GUI.contentColor, 1.0f);
	}
	
	public static void DrawLine (Rect rect, Color color)
	{
		DrawLine (rect, color, 1.0f);
	}
	
	public static void DrawLine (Rect rect, float width)
	{
		DrawLine (rect, GUI.contentColor, width);
	}
	
	public static void DrawLine (Rect rect, Color color, float width)
	{
		DrawLine (new Vector2 (rect.x, rect.y), new Vector2 (rect.x + rect.width, rect.y + rect.height), color, width);
	}
	
	public static void DrawLine (Vector2 pointA, Vector2 pointB)
	{
		DrawLine (pointA, pointB, GUI.contentColor, 1.0f);
	}
	
	public static void DrawLine (Vector2 pointA, Vector2 pointB, Color color)
	{
		DrawLine (pointA, pointB, color, 1.0f);
	}
	
	public static void DrawLine (Vector2 pointA, Vector2 pointB, float width)
	{
		DrawLine (pointA, pointB, GUI.contentColor, width);
	}
	
	public static void DrawLine (Vector2 pointA, Vector2 pointB, Color color, float width)
	{
		pointA.x = (int)pointA.x;
		pointA.y = (int)pointA.y;
		pointB.x = (int)pointB.x;
		pointB.y = (int)pointB.y;
		
		var savedColor = GUI.color;
		GUI.color = color;
		var savedMatrix = GUI.matrix;
		
		// Angle in degrees from A to B, e.g. A(0,0) to B(10,10) gives 45 and a length of about
		// 14.14.
		var angle = Mathf.Atan2 (pointB.y - pointA.y, pointB.x - pointA.x) * 180 / Mathf.PI;
		var length = (pointA - pointB).magnitude;
		// Rotating the GUI matrix about A lays an axis-aligned rect of this length and width along
		// the segment. The matrix and color are restored afterwards so later GUI calls are
		// unaffected.
		GUIUtility.RotateAroundPivot (angle, pointA);
		GUI.DrawTexture (new Rect (pointA.x, pointA.y, length, width), LineTex);
		GUI.matrix = savedMatrix;
		GUI.color = savedColor;
	}
}
