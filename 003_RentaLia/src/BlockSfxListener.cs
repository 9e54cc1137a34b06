using UnityEngine;
using DestructibleStructure;

/// <summary>
/// Plays the loosen sound of block materials: for each block that comes loose from a tower, and
/// for each chunk that splits off as a new tower.
/// </summary>
public class BlockSfxListener : MonoBehaviour
{
    private static BlockSfxListener s_instance;

    /// <summary>
    /// The listener in the scene, or a new one when there is none.
    /// </summary>
    public static BlockSfxListener instance
    {
        get
        {
            if (!s_instance)
            {
                s_instance = FindObjectOfType<BlockSfxListener>();
                if (!s_instance)
                {
                    s_instance = new GameObject("BlockSfxListener").AddComponent<BlockSfxListener>();
                }
            }
            return s_instance;
        }
    }

    void OnEnable()
    {
        DestructibleTower.onBlockLoosened += OnBlockLoosened;
    }

    void OnDisable()
    {
        DestructibleTower.onBlockLoosened -= OnBlockLoosened;
    }

    /// <summary>
    /// A split-off tower sounds like its first block coming loose, with the force of its motion.
    /// </summary>
    public void RegisterNewTower(DestructibleTower tower)
    {
        if (tower.blockListCount == 0)
        {
            return;
        }
        PlayLoosen(tower.blockList[0].gameObject, tower.blockMat[0], tower.rBody.velocity.magnitude * tower.rBody.mass);
    }

    private void OnBlockLoosened(DestructibleTowerBlock block)
    {
        PlayLoosen(block.gameObject, block.blockMat, 0f);
    }

    private void PlayLoosen(GameObject src, BlockMaterial mat, float force)
    {
        if (mat && mat.materialObject && Manager.Instance)
        {
            Manager.Instance.physEffectMan.HandleAudioForCollision(src, mat.materialObject.materialSound, PhysSfx.SfxType.LOOSEN, false, force, mat.materialObject);
        }
    }
}
