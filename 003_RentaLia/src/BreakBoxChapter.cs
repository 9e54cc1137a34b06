/// <summary>
/// The chapter holding the break box levels, one for each number of boxes: the player's boxes go
/// to the level at that position, or to the last level when they have more.
/// </summary>
public class BreakBoxChapter : Chapter
{
    /// <summary>
    /// totalBoxes is at least 1 (MenuManager loads nothing without boxes).
    /// </summary>
    public UniqueIDRef GetSceneRef(int totalBoxes)
    {
        return levelRefs[UnityEngine.Mathf.Min(totalBoxes, levelRefs.Count) - 1];
    }
}
