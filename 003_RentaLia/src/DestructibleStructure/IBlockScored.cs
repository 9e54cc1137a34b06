using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Separate from IBlockDestroyed, so a class can handle hits without handling destruction.
    /// </summary>
    public interface IBlockScored
    {
        // call when the user hit some block
        void OnBlockHitScoreZone(Block block);
    }
}
