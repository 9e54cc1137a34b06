using UnityEngine;

/// <summary>
/// This class is a record of blocks to spawn in the game with their spawning details.
/// </summary>
public class SpecialBlockConfigInstance
{
	/// <summary>
	/// The type of block that should be spawned in the level.
	/// </summary>
	public PlayerBlock.BlockType specialBlockType;
	/// <summary>
	/// The minimum amount of blocks to spawn.
	/// </summary>
	public int SpawnMinBlocks;
	/// <summary>
	/// The max amount of blocks to spawn.
	/// </summary>
	public int SpawnMaxBlocks;
	/// <summary>
	/// the level data, used for spawning the blocks.
	/// </summary>
	public LevelData levelData;
}
