using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Parameters arrive untyped, so each panel must check their count and types itself.
/// </summary>
public interface IPanelComponent
{
    // Used to open the Panel, pass parameters if is needed
    bool Init(params object[] parameters);

}
