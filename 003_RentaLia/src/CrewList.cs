using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Container class for list of crews to select
/// </summary>
public class CrewList : MenuList
{
  /// <summary>
  /// Crew upgrade list button prefab
  /// </summary>
  public GameObject buttonPrefab;

  /// <summary>
  /// Crew icon prefab
  /// </summary>
  public GameObject iconPrefab;

  /// <summary>
  /// Set up upgrade list
  /// </summary>
  public void Init(List<PlayerThrowable> throwables)
  {
    foreach (PlayerThrowable throwable in throwables)
    {
      // Outside play mode every crew is shown as unlocked.
      bool access = throwable.IsUnlocked || !Application.isPlaying;

      // Button
      GameObject button = this.InstantiateX(buttonPrefab, buttons.transform);
      // Buttons and icons are created in the same order, so matching child indices belong to the
      // same crew.
      button.GetComponent<MenuListItem>().menuData = throwable;

      // Icon
      GameObject icon = this.InstantiateX(iconPrefab, icons.transform);
      AutoImage iconComp = icon.GetComponentInChildren<AutoImage>();
      iconComp.SetSprite(throwable.icon);

      // Black out icon if locked
      iconComp.Image.color = access ? Color.white : Color.black;
    }

    // Needs at least one throwable; with none, GetChild(0) throws.
    SetHighlightItem(buttons.transform.GetChild(0).gameObject);
  }

  public void Clean()
  {
    buttons.transform.DestroyChildren();
    icons.transform.DestroyChildren();
  }
}
