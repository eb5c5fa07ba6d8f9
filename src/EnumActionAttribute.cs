/*
 * Marks a method with an enum type, kept in the public enumType field.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class EnumActionAttribute : PropertyAttribute
{
    public System.Type enumType;

    public EnumActionAttribute(System.Type enumType)
    {
        this.enumType = enumType;
    }
}
