using UnityEngine;

/// <summary>
/// A text colour preset, applied through TextColour.
/// </summary>
public class FontColour : ScriptableObject
{
	public Color colour = Color.white;
}
