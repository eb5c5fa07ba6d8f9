// Stand-in for Unity's inspector and component attributes.
using System;

namespace UnityEngine;

public sealed class SerializeField : Attribute { }

public sealed class HideInInspector : Attribute { }

public sealed class ExecuteInEditMode : Attribute { }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;

    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
}

public sealed class AddComponentMenu : Attribute
{
    public AddComponentMenu(string menuName) { }
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public abstract class PropertyAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public class HeaderAttribute : PropertyAttribute
{
    public readonly string header;

    public HeaderAttribute(string header) { this.header = header; }
}

public sealed class RangeAttribute : PropertyAttribute
{
    public readonly float min, max;

    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
}

public class TooltipAttribute : PropertyAttribute
{
    public readonly string tooltip;

    public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
}
