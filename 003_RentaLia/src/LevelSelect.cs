using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu state listing the levels of one chapter. Opened with the chapter as its first parameter;
/// playing a level spends its energy cost and loads it, or asks for energy when short.
/// </summary>
public class LevelSelect : MenuState
{
    public GameObject levelPanelPrefab;
    public Transform levelList;

    Chapter chapter;

    protected override void InitMenu(params object[] parameters)
    {
        if (parameters != null && parameters.Length > 0)
        {
            chapter = (Chapter)parameters[0];
        }
        // Without a parameter the chapter being played stays selected.
        if (chapter == null)
        {
            chapter = Chapter.CurrentChapter;
        }
        Chapter.CurrentChapter = chapter;
    }

    protected override void StartMenu()
    {
        List<LevelDataObject> levels = DataManager.Instance.LoadObjectsSYNC<LevelDataObject>(chapter.levelRefs);
        for (int i = 0; i < levels.Count; i++)
        {
            GameObject panel = Instantiate(levelPanelPrefab, levelList, false);
            panel.GetComponent<LevelPanel>().Init(i + 1, levels[i], this);
        }
    }

    public void PlayLevel(LevelDataObject level)
    {
        Chapter.CurrentChapter = chapter;
        int cost = level.GetEnergyCost();
        if (cost <= Energy.GetEnergy())
        {
            Energy.AdjustEnergy(-cost);
            SceneLoader.Instance.LoadLevel(level);
        }
        else
        {
            GetComponentInParent<MenuManager>().NotEnoughEnergy();
        }
    }

    public override void Back()
    {
        ChangeMenu("Chapter Select", false, chapter);
    }
}
