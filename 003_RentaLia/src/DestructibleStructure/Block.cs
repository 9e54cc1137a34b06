using System.Collections.Generic;
using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Base of tower blocks and loose blocks. Holds the static listener lists that the game
    /// modes and the rigidbody manager use to hear about destroyed and scored blocks.
    /// </summary>
    public class Block : MonoBehaviour
    {
        private static List<IBlockDestroyed> blockDestroyListeners = new List<IBlockDestroyed>();
        private static List<IBlockScored> blockScoredListeners = new List<IBlockScored>();

        public BlockMaterial blockMat;
        /// <summary>
        /// Cleared once the block has counted toward the goal, so it is never counted twice.
        /// </summary>
        public bool canBeScored = true;
        /// <summary>
        /// False for a block that is only swapped out for a loose body: its destruction then
        /// plays nothing and tells no listener.
        /// </summary>
        public bool registerBlockDestroy = true;
        /// <summary>
        /// Pooled particle effect tinted with the material colour; optional.
        /// </summary>
        public BlockDestrEffect destroyEffect;

        private bool isDestroyed;

        protected virtual void Awake()
        {
            if (!blockMat)
            {
                blockMat = GetComponent<BlockMaterial>();
            }
            ComponentCacher.RegisterBlock(ComponentCacher.UnityObj2ID(gameObject), this);
        }

        public static void AddBlockDestroyListener(IBlockDestroyed listener)
        {
            if (!blockDestroyListeners.Contains(listener))
            {
                blockDestroyListeners.Add(listener);
            }
        }

        public static void RemoveBlockDestroyListener(IBlockDestroyed listener)
        {
            blockDestroyListeners.Remove(listener);
        }

        public static void AddBlockScoredListener(IBlockScored listener)
        {
            if (!blockScoredListeners.Contains(listener))
            {
                blockScoredListeners.Add(listener);
            }
        }

        public static void RemoveBlockScoredListener(IBlockScored listener)
        {
            blockScoredListeners.Remove(listener);
        }

        /// <summary>
        /// Plays the effects, tells the listeners (zoneDestroyed when src is the score area's
        /// destroy zone) and removes the block. Only the first call does anything.
        /// </summary>
        public virtual void DestroyBlock(GameObject src, bool playSound = true)
        {
            if (isDestroyed)
            {
                return;
            }
            isDestroyed = true;

            if (registerBlockDestroy)
            {
                BlockMaterialType mat = blockMat ? blockMat.materialObject : null;
                if (playSound && mat != null)
                {
                    Manager.Instance.physEffectMan.HandleAudioForCollision(gameObject, mat.materialSound, PhysSfx.SfxType.DESTROY, false, 0f, mat);
                }

                GameObject effect;
                if (destroyEffect && mat != null && mat.playDestructionParticles && ParticlePooler.Instance.Spawn(destroyEffect.gameObject, transform.position, Quaternion.identity, out effect))
                {
                    effect.GetComponent<BlockDestrEffect>().SetColor(mat.GeneralColor);
                }

                bool zoneDestroyed = src != null && src == Manager.Instance.scoreArea.destroyZone;
                // Listeners may remove themselves while being told.
                IBlockDestroyed[] listeners = blockDestroyListeners.ToArray();
                for (int i = 0; i < listeners.Length; ++i)
                {
                    listeners[i].OnBlockDestroyed(this, zoneDestroyed);
                }
            }

            canBeScored = false;
            Destroy(gameObject);
        }

        /// <summary>
        /// A scoreable block that fell out of play counts once toward the goal.
        /// </summary>
        public void ScoreBlockForFalling()
        {
            if (!canBeScored)
            {
                return;
            }

            IBlockScored[] listeners = blockScoredListeners.ToArray();
            for (int i = 0; i < listeners.Length; ++i)
            {
                listeners[i].OnBlockHitScoreZone(this);
            }
            canBeScored = false;
        }
    }
}
