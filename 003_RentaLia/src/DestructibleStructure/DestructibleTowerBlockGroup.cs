using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Parent of the blocks of one multi-cell piece. The piece breaks off whole: the tower then
    /// gives this object a Rigidbody and turns its playback on.
    /// </summary>
    public class DestructibleTowerBlockGroup : MonoBehaviour
    {
        [HideInInspector] public DestructibleTowerBlock[] children = new DestructibleTowerBlock[0];
        public DestructibleTower structure;
        public PhysicsPlayback playBack;

        void Awake()
        {
            if (!playBack)
            {
                playBack = GetComponent<PhysicsPlayback>();
                if (!playBack)
                {
                    playBack = gameObject.AddComponent<PhysicsPlayback>();
                }
            }
            // Nothing to record until the piece has its own body.
            playBack.enabled = GetComponent<Rigidbody>() != null;
            if (!structure)
            {
                structure = GetComponentInParent<DestructibleTower>();
            }
            GatherChildren();
        }

        /// <summary>
        /// Moves the group (and its blocks) into tower, keeping the world pose.
        /// </summary>
        public void Init(DestructibleTower tower)
        {
            structure = tower;
            transform.SetParent(tower.transform, true);
            GatherChildren();
        }

        private void GatherChildren()
        {
            children = GetComponentsInChildren<DestructibleTowerBlock>();
            for (int i = 0; i < children.Length; i++)
            {
                children[i].blockGrouping = this;
            }
        }
    }
}
