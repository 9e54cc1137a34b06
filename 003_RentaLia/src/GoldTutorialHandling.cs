/*
 * On levels with no stars earned, multiplies the gold special block's minimum spawn count by
 * twelve and sets the maximum to match.
 */
using UnityEngine;

//not tutorial, but scripted.

public class GoldTutorialHandling : MonoBehaviour
{
	public void OnModifySpecialBlockSpawnValues(SpecialBlockConfigInstance spawnData)
	{
		if(spawnData.levelData.levelDataObject.starsEarned == 0 && spawnData.specialBlockType == PlayerBlock.BlockType.GOLD)
		{
			spawnData.SpawnMinBlocks *= 12;
			spawnData.SpawnMaxBlocks = spawnData.SpawnMinBlocks;
		}
	}



}
