using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu state class for purchasing upgrades for crew throwables
/// </summary>
public class CrewUpgrade : MenuState, IMenuListListener
{
  /// <summary>
  /// Upgrade tutorial UI
  /// </summary>
  public GameObject upgradeTutorialPrefab;

  /// <summary>
  /// Left side upgrade class buttons
  /// </summary>
  public CrewList crewTabs;

  /// <summary>
  /// Right side class shop
  /// </summary>
  public StatsPanel statsPanel;

  /// <summary>
  /// Crews to display
  /// </summary>
  [UniqueIDRefFilter(typeof(PlayerThrowable))]
  public List<UniqueIDRef> crewRefs;

  List<PlayerThrowable> throwables;

  bool cheat;

  /// <summary>
  /// Initialise the menu, loading the crew throwables
  /// </summary>
  protected override void InitMenu(params object[] parameters)
  {
    // Loaded again on every init, in crewRefs order. StartMenu shows the first entry, so crewRefs
    // must not resolve to an empty list.
    throwables = PlayerThrowable.GetThrowables(crewRefs);

    // Other parameters
    if (parameters != null)
    {
      // cheat is reset only when parameters are passed; null parameters keep the previous value.
      cheat = false;
      
      foreach (object o in parameters)
      {
        if (o.GetType() == typeof(string) && (string)o == "cheat")
        {
          cheat = true;
        }
        // First show upgrade tutorial
        else if (o.GetType() == typeof(GameObject))
        {
          // Any GameObject parameter is treated as the tutorial prefab and spawned beside the
          // state machine, not inside this menu.
          GameObject tutorial = Instantiate((GameObject)o, menuStateMachine.transform.parent);
          tutorial.GetComponent<UpgradeTutorial>().Init(this);
        }
      }
    }

    if(cheat)
    {
      // GetComponentsInChildren without arguments skips inactive widgets.
      StatWidget[] widgets = GetComponentsInChildren<StatWidget>();
      foreach(StatWidget w in widgets)
      {
        w.CheatsOn();
      }
    }
  }

  /// <summary>
  /// Setup left panel upgrade tabs
  /// </summary>
  protected override void StartMenu()
  {
    crewTabs.Init(throwables);
    statsPanel.Init(throwables[0]);
  }

  /// <summary>
  /// Tab item callback
  /// </summary>
  public void SelectMenuListItem(object data)
  {
    // data is the PlayerThrowable that CrewList stored as menuData.
    statsPanel.Init((PlayerThrowable)data);
  }
}
