/// <summary>
/// The chapter holding the break box levels. Each level has room for a number of boxes, and the
/// player's boxes go to the first level with room for all of them, or else to the last level.
/// </summary>
public class BreakBoxChapter : Chapter
{
    public int[] boxesPerLevel = new int[0]; // The number of break box placeholders in each level of levelRefs, in the same order.

    public UniqueIDRef GetSceneRef(int totalBoxes)
    {
        for (int i = 0; i < levelRefs.Count - 1 && i < boxesPerLevel.Length; i++)
        {
            if (boxesPerLevel[i] >= totalBoxes)
            {
                return levelRefs[i];
            }
        }
        return levelRefs[levelRefs.Count - 1];
    }
}
