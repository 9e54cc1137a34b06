using System;

/// <summary>
/// Build hint: every asset of this type is packed into one bundle per type (@dlc packaging).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class DLCGroupByTypeAttribute : Attribute
{
}
