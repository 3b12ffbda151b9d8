/*
 * Describes one tutorial element to highlight or to check for clicks: which element, highlight
 * type, click counts, a sprite name and an object reference. == compares only element, while
 * Equals and GetHashCode keep reference identity, so two distinct descriptors for the same element
 * are == but not Equals.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public partial class TutorialElementDescriptor
{
	public eHLElement element;
	public eHighlightType hlType;
	public int clickAmount;
	public int requiredAmount;
	public string extraSpriteName = string.Empty;
	public GameObject objectRef;

	public TutorialElementDescriptor()
	{
	    extraSpriteName = string.Empty;
	}
	
	/// <summary>
	/// Copies every field but extraSpriteName, which starts empty; a null source leaves the
	/// defaults.
	/// </summary>
	public TutorialElementDescriptor (TutorialElementDescriptor hl)
	{
	    extraSpriteName = string.Empty;
		if (hl != null)
		{
			this.element = hl.element;
			this.hlType = hl.hlType;
			this.clickAmount = hl.clickAmount;
			this.requiredAmount = hl.requiredAmount;
			this.objectRef = hl.objectRef;
			this.DestroyOnDisable = hl.DestroyOnDisable;
		}
	}

	/// <summary>
	/// True for a null reference or for a value type's default, such as 0 for int.
	/// </summary>
	public static bool IsNull<T>(T obj)
	{
		return EqualityComparer<T>.Default.Equals(obj, default(T));
	}

	public static bool operator ==(TutorialElementDescriptor x, TutorialElementDescriptor y)
	{
		if (ReferenceEquals(x, y))
		{
			return true;
		}

		// Casting to object avoids calling this operator recursively; when exactly one side is
		// null the result is false.
		if (((object)x == null) != ((object)y == null))
		{
			return false;
		}

		var xIsNull = IsNull(x);
		var yIsNull = IsNull(y);
		if (xIsNull || yIsNull)
		{
			return xIsNull == yIsNull;
		}

		// Only element decides equality, so descriptors differing in objectRef or click counts
		// still compare equal.
		if (x.element != y.element)
		{
			return false;
		}

		return true;
	}

	public static bool operator !=(TutorialElementDescriptor x, TutorialElementDescriptor y)
	{
		return !(x == y);
	}

	public override bool Equals(System.Object obj)
	{
		return base.Equals(obj);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public bool DestroyOnDisable { get; set; }
	
	/// <summary>
	/// Resets to NONE for reuse; DestroyOnDisable becomes true, while a newly constructed
	/// descriptor has it false.
	/// </summary>
	public void Clear()
	{
		element = eHLElement.NONE;
		objectRef = null;
		DestroyOnDisable = true;
		hlType = eHighlightType.DEFAULT;
		clickAmount = 0;
		requiredAmount = 0;
	}
}
