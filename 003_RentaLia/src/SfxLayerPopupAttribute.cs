using UnityEngine;

/// <summary>
/// Editor hint: the int field is picked from a dropdown of the sound effect layers.
/// </summary>
public class SfxLayerPopupAttribute : PropertyAttribute
{
}
