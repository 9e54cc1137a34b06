using UnityEngine;

/// <summary>
/// Where a block's faces sit in the block texture atlas: a grid of atlasColumns by atlasRows
/// tiles counted from the top left, one tile per face in the tower's direction order (up, down,
/// left, right, forward, backward). Faces without an entry use the first tile.
/// </summary>
[System.Serializable]
public class BlockLook
{
    public int atlasColumns = 1;
    public int atlasRows = 1;
    public int[] faceTiles = { 0 };

    [System.NonSerialized]
    private Rect[] faceUVs;

    /// <summary>
    /// Works out the UV rectangle of each face once, for the tower mesh.
    /// </summary>
    public void GatherUVs()
    {
        faceUVs = new Rect[6];
        float w = 1f / atlasColumns;
        float h = 1f / atlasRows;
        for (int i = 0; i < faceUVs.Length; i++)
        {
            int tile = i < faceTiles.Length ? faceTiles[i] : (faceTiles.Length > 0 ? faceTiles[0] : 0);
            // With 4 columns and 2 rows, tile 5 is column 1 of the lower row: (0.25, 0, 0.25, 0.5).
            faceUVs[i] = new Rect((tile % atlasColumns) * w, 1f - (tile / atlasColumns + 1) * h, w, h);
        }
    }

    public Rect GetFaceUV(int direction)
    {
        if (faceUVs == null)
        {
            GatherUVs();
        }
        return faceUVs[direction];
    }
}
