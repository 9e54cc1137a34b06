using System;
using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// One cell of a tower: a child collider of the tower's Rigidbody, drawn by the tower's
    /// combined mesh. Cells are 0.5 units apart in the tower's local space.
    /// </summary>
    public class DestructibleTowerBlock : Block
    {
        public const float CellSize = 0.5f;

        [Serializable]
        public struct GridPos
        {
            public int x;
            public int y;
            public int z;

            public GridPos(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public static GridPos operator +(GridPos a, GridPos b)
            {
                return new GridPos(a.x + b.x, a.y + b.y, a.z + b.z);
            }
        }

        public GridPos gridPos;
        [HideInInspector] public int gridIndex;
        [HideInInspector] public int listindex;
        [HideInInspector] public int clusterId = -1;
        [HideInInspector] public bool markedForSplit;
        /// <summary>
        /// Set on blocks that rest on a platform; they count as grounded.
        /// </summary>
        public bool againstPlatform;
        [HideInInspector] public bool brokeAway;

        public DestructibleTower structure;
        public DestructibleTowerBlockGroup blockGrouping;
        [HideInInspector] public BoxCollider boxColl;
        /// <summary>
        /// The inactive body that replaces this block when it is loosened in pooled mode.
        /// </summary>
        [HideInInspector] public LooseBlock looseBlock;

        [HideInInspector] public float currentStress;
        [HideInInspector] public float currentStressBelow;
        [HideInInspector] public float currentStability;
        [HideInInspector] public float previousStress;
        [HideInInspector] public float previousStressBelow;
        [HideInInspector] public float previousStability;

        /// <summary>
        /// A block placed under a tower in the scene or a prefab finds its tower and group here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            boxColl = GetComponent<BoxCollider>();
            if (!structure)
            {
                structure = GetComponentInParent<DestructibleTower>();
            }
            if (!blockGrouping)
            {
                blockGrouping = GetComponentInParent<DestructibleTowerBlockGroup>();
            }
            if (structure)
            {
                PrepareForTower(structure);
            }
        }

        /// <summary>
        /// Puts the block in a tower at (x, y, z). A split passes false: the block keeps its world
        /// pose, which already matches the new tower's cell. A restored block passes true and is
        /// placed on its cell.
        /// </summary>
        public void Init(DestructibleTower tower, DestructibleTowerBlockGroup group, int x, int y, int z, bool placeOnCell = false)
        {
            structure = tower;
            blockGrouping = group;
            gridPos = new GridPos(x, y, z);
            clusterId = -1;
            markedForSplit = false;
            brokeAway = false;

            transform.SetParent(group ? group.transform : tower.transform, true);
            if (placeOnCell)
            {
                transform.position = tower.transform.TransformPoint(new Vector3(x, y, z) * CellSize);
                transform.rotation = tower.transform.rotation;
            }
            if (!boxColl)
            {
                boxColl = GetComponent<BoxCollider>();
            }
            PrepareForTower(tower);
        }

        /// <summary>
        /// The tower mesh draws the block, so its own renderer is off; a loose body is readied.
        /// </summary>
        private void PrepareForTower(DestructibleTower tower)
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr)
            {
                mr.enabled = false;
            }

            GameMaterialTypesLookup lookup = GameMaterialTypesLookup.Instance;
            if (looseBlock == null && !tower.isPlatform && DestructibleTower.usePooledBlocks && lookup && lookup.looseBlockPrefab)
            {
                looseBlock = Instantiate(lookup.looseBlockPrefab, transform);
                looseBlock.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hands this block over to its loose body: pose, material, special block, material scripts
        /// and scoring move to it, and it starts with the tower's motion. This block then only
        /// waits to be destroyed silently.
        /// </summary>
        public LooseBlock ActivateLooseBlock()
        {
            LooseBlock loose = looseBlock;
            looseBlock = null;

            loose.transform.SetParent(null, false);
            loose.transform.position = transform.position;
            loose.transform.rotation = transform.rotation;
            loose.transform.localScale = transform.lossyScale;
            loose.name = name;

            BlockMaterial mat = loose.GetComponent<BlockMaterial>();
            mat.SetMat(blockMat.materialObject, blockMat.joinId, blockMat.matTier, false);
            mat.density = blockMat.density;
            mat.adherence = blockMat.adherence;
            mat.materialLook = blockMat.materialLook;

            foreach (BlockMaterialScript script in GetComponents<BlockMaterialScript>())
            {
                BlockMaterialScript copy = (BlockMaterialScript)loose.gameObject.AddComponent(script.GetType());
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(script), copy);
                copy.enabled = script.enabled;
            }
            SpecialBlock special = GetComponent<SpecialBlock>();
            if (special)
            {
                SpecialBlock copy = (SpecialBlock)loose.gameObject.AddComponent(special.GetType());
                copy.CopyFrom(special);
            }

            loose.canBeScored = canBeScored;
            canBeScored = false;
            registerBlockDestroy = false;

            loose.gameObject.SetActive(true);
            loose.Init();
            loose.rBody.isKinematic = false;
            if (structure && structure.rBody)
            {
                loose.rBody.velocity = structure.rBody.velocity;
                loose.rBody.angularVelocity = structure.rBody.angularVelocity;
            }
            PhysicsPlayback playback = loose.GetComponent<PhysicsPlayback>();
            if (playback)
            {
                playback.SaveState();
            }
            return loose;
        }

        /// <summary>
        /// Returns the loosened object, or null when the block stayed or was destroyed.
        /// </summary>
        public GameObject ReceiveExplosiveForce(Vector3 force, GameObject src, bool triggerSpecials, float effectDelay)
        {
            if (!structure)
            {
                return null;
            }
            return structure.ReceiveExplosiveForce(this, force, src, triggerSpecials, effectDelay);
        }

        /// <summary>
        /// A block still in a tower is destroyed through the tower, which takes it out of the grid
        /// first and then calls this again without a tower.
        /// </summary>
        public override void DestroyBlock(GameObject src, bool playSound = true)
        {
            if (structure)
            {
                structure.DestroyBlock(this, src, playSound);
                return;
            }
            base.DestroyBlock(src, playSound);
        }
    }
}
