using System;
using UnityEngine;

/// <summary>
/// Editor hint: narrows the ID picker of a UniqueIDRef field to objects with this component, or to scenes.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class UniqueIDRefFilterAttribute : PropertyAttribute
{
    public Type FilterType;

    public UniqueIDRefFilterAttribute()
    {
    }

    public UniqueIDRefFilterAttribute(Type filterType)
    {
        FilterType = filterType;
    }
}
