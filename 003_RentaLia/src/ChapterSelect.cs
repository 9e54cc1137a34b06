/*
 * Menu state that picks the chapter the swipe area opens on. It uses a chapter passed as the first
 * menu parameter, or else the one held in the static lastSelectedChapter. That value is saved
 * whenever this menu is disabled or destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChapterSelect : MenuState
{
    public ChapterSwipeArea chapterSwipeArea;
    public Chapter selectedChapter;
    public static UniqueIDRef lastSelectedChapter;

    private void OnDestroy()
    {
        if(selectedChapter)
            lastSelectedChapter = selectedChapter.GetComponent<UniqueID>();
    }

    private void OnDisable()
    {
        if (selectedChapter)
            lastSelectedChapter = selectedChapter.GetComponent<UniqueID>();
    }

    protected override void InitMenu(params object[] parameters)
    {
        if (parameters != null && parameters.Length > 0)
        {
            selectedChapter = (Chapter)parameters[0];
        }
    }

    protected override bool InitMenuWithPreviousState()
    {
        // Returns false when no ID is stored or the synchronous load finds no chapter.
        if (lastSelectedChapter.ID == null)
            return false;

        selectedChapter = DataManager.Instance.LoadObjectSYNC<Chapter>(lastSelectedChapter);

        return selectedChapter!=null;
    }

    protected override void StartMenu()
    {
        chapterSwipeArea.Init(selectedChapter,this);
    }
}
