using UnityEngine;

/// <summary>
/// Editor hint: the field is shown but cannot be edited in the inspector.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
