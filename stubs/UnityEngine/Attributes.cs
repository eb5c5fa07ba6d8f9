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

/// <summary>
/// Header, Range and Tooltip drop their arguments here. Unity keeps them in public fields: header,
/// min and max, and tooltip.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public class HeaderAttribute : PropertyAttribute
{
    public HeaderAttribute(string header) { }
}

public sealed class RangeAttribute : PropertyAttribute
{
    public RangeAttribute(float min, float max) { }
}

public class TooltipAttribute : PropertyAttribute
{
    public TooltipAttribute(string tooltip) { }
}
