using UnityEngine;

/// <summary>
/// Editor hint: the string field holds a localization term key and is picked from the term list.
/// </summary>
public class LocalizedTermAttribute : PropertyAttribute
{
}
