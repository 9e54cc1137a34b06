/*
 * Declares a single callback that receives a selected item as an untyped object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public interface IMenuListListener
{
    /// <summary>
    /// Implementers must cast the item to whatever type they expect.
    /// </summary>
    void SelectMenuListItem(object item);
}
