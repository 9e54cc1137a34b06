using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Notified when a Tab is selected; returning false leaves that click unhandled.
/// </summary>
public interface ITabListener
{
    /* Return True if the click event is handeled 
     */
    bool TabSelected(Tab tab);
}
