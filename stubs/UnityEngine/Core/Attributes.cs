// Stand-ins for the engine's script attributes (inspector, component requirements, serialization).
using System;

namespace UnityEngine
{
	public abstract partial class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() { height = 8f; } public SpaceAttribute(float height) { this.height = height; } }
	[AttributeUsage(AttributeTargets.Field)]
	public partial class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public partial class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public partial class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public partial class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class SelectionBaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class AddComponentMenu : Attribute
	{
		public readonly string componentMenu; public readonly int componentOrder;
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; }
	}
}
namespace UnityEngine
{
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public sealed partial class DisallowMultipleComponent : System.Attribute { }
}

namespace UnityEngine.Serialization
{
	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
	public partial class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } public string oldName { get; } }
}
namespace UnityEngine.Assertions
{
	public static partial class Assert
	{
		/// <summary>
		/// Every failed check is logged here. Unity's Assert.IsTrue is left out of builds without
		/// UNITY_ASSERTIONS, and it throws instead when Assert.raiseExceptions is set.
		/// </summary>
		public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
	}
}
