using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Destruction callback; a zoneDestroyed flag arrives with each destroyed Block.
    /// </summary>
    public interface IBlockDestroyed
    {
        // will be called when the block is destroyed
        void OnBlockDestroyed(Block block, bool zoneDestroyed);
    }
}
