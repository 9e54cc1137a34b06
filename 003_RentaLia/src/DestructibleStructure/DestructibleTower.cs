/*
 * Simulates a rigid tower made of grid blocks that carries load down to the ground, breaks or
 * loosens blocks when they are hit or overloaded, and splits into separate towers when parts lose
 * their connection. Blocks sit in a padded 3D grid (compositeObjects, gridIndex2BlockIndex) and in
 * a compact list whose slot numbers index parallel per-block stress and stability arrays; SetBlock
 * keeps the grid and the list in step. Each Update runs propagateStress one to five times. These
 * ticks spread stability (steps to ground) and stress along load paths. Once values stop changing,
 * a tick checks for overloaded blocks, marks a floor to fail and flood-fills clusters so that
 * CheckForSplit can move detached parts into new towers. Collisions and explosions reach blocks
 * through BreakAway, which flags the structure as modified for the next tick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace DestructibleStructure
{
    /// <summary>
    /// Also a RigidBodyManager collision listener: Init registers it together with the Rigidbody,
    /// and OnDestroy unregisters it.
    /// </summary>
    public class DestructibleTower : MonoBehaviour, RigidBodyManager.IOnCollision
    {
        private const bool ALLOW_LOOSE_BLOCKS = true;
        /// <summary>
        /// Direction indices come in opposite pairs (0/1, 2/3, 4/5), so OppositeDirection only
        /// flips between the even and odd member. They index directionTransforms,
        /// neighboursGridIndex and the six per-block slots of directionalStress and
        /// directionalStability.
        /// </summary>
        public const int DIRECTION_UP = 0;
        public const int DIRECTION_DOWN = 1;
        public const int DIRECTION_LEFT = 2;  
        public const int DIRECTION_RIGHT = 3; 
        public const int DIRECTION_FORWARD = 4; 
        public const int DIRECTION_BACKWARD = 5; 

        /// <summary>
        /// Shared by all towers: the first tower to run Update in a frame sees a new Time.time,
        /// records it and resets TowersAreSettled to true.
        /// </summary>
        private static float lastUpdateTime;

        /// <summary>
        /// Set true only in Init for towers not made by a split, and Init runs once, so once
        /// anti-wobble is switched off it never comes back on.
        /// </summary>
        private bool useAntiWooble;

        private const float antiWobbleThresholdBreak = 0.01f;
        private Vector3 initialPos;
        private Quaternion initalrotation;



        /// <summary>
        /// Reset to true by the first tower to update in a frame and cleared by any later-updating
        /// tower whose stress pass still changed values, so after all towers update it is true only
        /// if each of them settled.
        /// </summary>
        public static bool TowersAreSettled = false;

        /// <summary>
        /// Selects the incremental mode of propagateStress. In it, each block keeps six directional
        /// stress and stability values written by its neighbours, and blocks whose own and
        /// neighbours' values did not change are skipped. When false, every block is recomputed
        /// from scratch each tick.
        /// </summary>
        public static bool markDirtyBlocks = false;
        /// <summary>
        /// When true, a loosened ungrouped block is replaced by a LooseBlock from
        /// ActivateLooseBlock instead of getting a Rigidbody of its own.
        /// </summary>
        public static bool usePooledBlocks = true;

        public delegate void OnBlockLoosened(DestructibleTowerBlock block);
        /// <summary>
        /// Raised for each block knocked loose rather than destroyed, including each child of a
        /// loosened group.
        /// </summary>
        public static event OnBlockLoosened onBlockLoosened;
        /// <summary>
        /// Tower size in grid cells. The Padded fields add one empty cell on each side, so
        /// neighbour lookups at the edges stay inside the arrays and read -1.
        /// </summary>
        public Vector3 structuredimensions;
        public int structuredimensionsX;
        public int structuredimensionsY;
        public int structuredimensionsZ;
        public int structuredimensionsPaddedX;
        public int structuredimensionsPaddedY;
        public int structuredimensionsPaddedZ;

        /// <summary>
        /// Platforms skip Update's stress ticks, ignore collisions and return null from BreakAway,
        /// so they never lose blocks that way.
        /// </summary>
        public bool isPlatform;
		/// <summary>
		/// Counts ticks that changed values since the tower last settled; it is reset to 0 on the
		/// first change after settling.
		/// </summary>
		public int framesSpentPropagating;
		/// <summary>
		/// True after a tick in which no block's stress, stress below or stability changed.
		/// </summary>
		public bool doneProgatingStress;
        private static DestructibleTowerBlock[] neighbours = new DestructibleTowerBlock[6];
        /// <summary>
        /// Scratch buffer shared by all towers. SetNeighbourIndicies overwrites it, so each reader
        /// uses it straight after the call for the same block.
        /// </summary>
        private static int[] neighboursGridIndex = new int[6];

		/// <summary>
		/// SetBlock changes this together with blockListCount, so the two stay equal; when it
		/// reaches 0, Update destroys the tower.
		/// </summary>
		public int objectsInStruct;
        private bool structureModified;
        private bool checkStructureIntegrity;
        /// <summary>
        /// Set in Init when the tower starts with minStructSize blocks or fewer; Update's BreakAll
        /// check skips such towers.
        /// </summary>
        private bool	isSmallStructure;

        /// <summary>
        /// Lowest grid y of any block, recomputed on every full stress tick. Blocks at or below it
        /// count as resting on stable ground.
        /// </summary>
        public int bottomfloor;
        /// <summary>
        /// Padded grid of block references indexed by grid index; null cells are empty.
        /// </summary>
        DestructibleTowerBlock[] compositeObjects;
		/// <summary>
		/// Maps a grid index to the block's slot in blockList, or -1 for empty and padding cells.
		/// Every neighbour test in this class reads this array.
		/// </summary>
		public int[] gridIndex2BlockIndex;
		/// <summary>
		/// Blocks fill slots 0..blockListCount-1. A block's slot equals its listindex and indexes
		/// every per-block array below, so removing a block swaps the last block into the hole.
		/// </summary>
		public DestructibleTowerBlock[] blockList;
		public int blockListCount;
		/// <summary>
		/// True means the block's values did not change in the last tick. propagateStress and
		/// SetBlock set it to false when a block or its neighbourhood changes.
		/// </summary>
		public bool[] dirtyBlockFlags;

		/// <summary>
		/// Stability is the number of block steps to stable ground: 0 on the ground, plus 1 per
		/// step, and 1000 while no path has been found. Each current/previous pair holds this tick
		/// and the last one.
		/// </summary>
		public float[] currentStability;
		public float[] previousStability;

		/// <summary>
		/// Stress holds the largest load handed to the block from the side or from above. Stress
		/// below holds the block's own load when nothing is under it, or the load handed up from
		/// the block beneath.
		/// </summary>
		public float[] currentStress;		
		public float[] previousStress;

		public float[] currentStressBelow;
		public float[] previousStressBelow;
		public BlockMaterial[] blockMat;

		/// <summary>
		/// Six slots per block at listindex*6+direction, used only when markDirtyBlocks is set.
		/// Slot d holds what the neighbour in direction d last sent.
		/// </summary>
		public float[] directionalStress;
		public float[] directionalStability;

        /// <summary>
        /// Grid offsets per direction, filled in Init; PressureBreakAt adds them to a block's grid
        /// position.
        /// </summary>
        private DestructibleTowerBlock.GridPos[] directionTransforms;


        public Rigidbody rBody;
        private DestructibleTowerMeshGen2 meshGenerator;
        public PhysicsPlayback physPlayback;
        /// <summary>
        /// Set by BuildTowerFromCluster, which copies the original's value when there is one, so it
        /// names the first tower in a chain of splits.
        /// </summary>
        public DestructibleTower splitFrom;
		public bool destroyOnBreakAway;
        /// <summary>
        /// Stays -1 until Init derives it from the footprint width.
        /// </summary>
        public float towerStressThreshold = -1;
		/// <summary>
		/// Gates the integrity and split handling in propagateStress and all collision damage in
		/// OnCollisionEnter. Init can turn it off, and OnLevelStart turns it back on.
		/// </summary>
		public bool allowBlocksToBreakOff = true;

        /// <summary>
        /// When false, overloaded blocks can still shatter, but no pressure break or floor split is
        /// started.
        /// </summary>
        public bool cantopple = true;
        public float towerStressModifier = 1;
		public float towerStabilityModifier = 1;


        /// <summary>
        /// Multiplied by the block's adherence in ForceThresholdMet for hits that are not impulses.
        /// </summary>
        public const float forceBreakThreshold = 1f;
        public const float impulseBreakThreshold = 3f;
        /// <summary>
        /// Scale impact force in tower-on-tower hits: the struck tower takes 1% of the force and
        /// the striking tower takes all of it.
        /// </summary>
        private const float TowerRecieveDamageModifier = 0.01f;
		private const float TowerGiveDamageModifier = 1;

		/// <summary>
		/// Bounds for stressTicksPerFrame. Update lowers it by one per frame while FPSTracker
		/// reports slow frames and raises it otherwise.
		/// </summary>
		private const int stressTicksPerFrameMax = 5;		
		private const int stressTicksPerFrameMin = 1;

		/// <summary>
		/// When false, ticks stop after the structural checks. The value is copied to towers split
		/// from this one.
		/// </summary>
		public bool calculateStress = true;
		private int stressTicksPerFrame = stressTicksPerFrameMax;

        /// <summary>
        /// Towers or split clusters with this many blocks or fewer are broken into loose blocks
        /// rather than kept as a structure.
        /// </summary>
        private const int minStructSize = 4;
        private bool inited;
        
        /// <summary>
        /// Slot in the static towersInLevel registry, or -1 when not registered.
        /// </summary>
        private int towerListIndex = -1;
        /// <summary>
        /// Registry of initialised towers, compacted by swap-removal and doubled in size when full;
        /// towersHead is the number of slots in use.
        /// </summary>
        private static DestructibleTower[] towersInLevel = new DestructibleTower[100];
        private static int towersHead = 0;
        /// <summary>
        /// Set whenever blocks change; LateUpdate rebuilds the mesh once and clears the flag.
        /// </summary>
        private bool needsMeshRegenerate = true;




        /// <summary>
        /// Global switch that stops Update's stress ticks and self-destruction for every tower;
        /// LateUpdate mesh rebuilds still run.
        /// </summary>
        public static bool DisableAllUpdates = false;

        // call this to set size before first awake / load
        public void SetSize( Vector3 size )
        {
            structuredimensions = size;
            structuredimensionsX = (int)size.x;
            structuredimensionsY = (int)size.y;
            structuredimensionsZ = (int)size.z;
            // Padded sizes add an empty border cell on each side: a 3x4x2 tower gets a 5x6x4 grid
            // of 120 cells.
            structuredimensionsPaddedX = structuredimensionsX + 2;
            structuredimensionsPaddedY = structuredimensionsY + 2;
            structuredimensionsPaddedZ = structuredimensionsZ + 2;
        }

        /// <summary>
        /// Registers in ComponentCacher under its object id, which is how other towers'
        /// OnCollisionEnter recognises this object as a tower.
        /// </summary>
        void Start()
        {
            Manager.onLevelStart += OnLevelStart;
            physPlayback =  GetComponent<PhysicsPlayback>();
            ComponentCacher.RegisterDestructibleTower (ComponentCacher.UnityObj2ID(gameObject), this);
        }

        /// <summary>
        /// Undoes Init's collision listener and registry slot and Start's level-start subscription;
        /// a tower never registered has index -1 and is skipped.
        /// </summary>
        void OnDestroy()
        {
            RigidBodyManager.Instance.RemoveListenerOnCollision(GetComponent<Rigidbody>(), this);
            RemoveTowerFromTowerList();
            Manager.onLevelStart -= OnLevelStart;
        }

        public void OnCollision(RigidBodyManager.OnCollisionDataAll collisionDataAll)
        {
            if (!isPlatform)
            {
                RigidBodyManagerOnCollision(collisionDataAll);
            }
        }

        /// <summary>
        /// Installs a preallocated padded grid and a matching map with every cell set to -1
        /// (empty). Init then skips scanning child blocks, because compositeObjects is no longer
        /// null.
        /// </summary>
        public void SetRawBlockData(DestructibleTowerBlock[] data)
        {
            compositeObjects = data;
            gridIndex2BlockIndex = new int[data.Length];
            for (int i = 0; i < gridIndex2BlockIndex.Length; ++i)
            {
                gridIndex2BlockIndex[i] = -1;
            }
        }


        /// <summary>
        /// Allocates per-block arrays for at most count blocks. SetBlock does not grow them, so
        /// count must cover every block that will be added.
        /// </summary>
        public void SetBlockListSize( int count)
        {
		    blockList = new DestructibleTowerBlock[count];

			dirtyBlockFlags = new bool[count];

			currentStability = new float[count];		
			previousStability = new float[count];

			currentStress = new float[count];	
			previousStress = new float[count];

			currentStressBelow = new float[count];			
			previousStressBelow = new float[count];



			directionalStress = new float[count * 6];
			directionalStability = new float[count * 6];

			blockMat = new BlockMaterial[count];


			// Every directional stability slot starts at 1000, the no-path value, so a missing
			// neighbour never wins the minimum taken in propagateStress.
			for (int i = 0 ; i  < count * 6; ++i)
			{
				directionalStability[i] = 1000.0f;
			}

		}

		/// <summary>
		/// Shifts this tick's values into the previous arrays and resets the current ones (stress
		/// to 0, stability to 1000), so the next tick rebuilds them from neighbours' previous
		/// values.
		/// </summary>
		public void Block_NewStressFrame( int index)
		{
            previousStress[index] = currentStress[index] ;
            currentStress[index] = 0.0f;

			previousStressBelow[index] = currentStressBelow[index];
			currentStressBelow[index] = 0.0f;

            previousStability[index] = currentStability[index] ;
            currentStability[index] = 1000.0f;
		}

		/// <summary>
		/// Exact float comparison: any change, however small, keeps doneProgatingStress false for
		/// another tick.
		/// </summary>
		public bool Block_DidStressValuesChange( int index)
        {
			return 
				currentStress[index] != previousStress[index] ||
				currentStability[index] != previousStability[index] ||
				currentStressBelow[index] != previousStressBelow[index];
		}

		public float Block_GetMass( int index)
		{
			return blockMat[index].GetMass();			
		}



        /// <summary>
        /// Re-enables breaking that Init may have switched off. For towers still using anti-wobble,
        /// it records the starting pose used as the drift reference and starts the damping
        /// coroutine.
        /// </summary>
        private void OnLevelStart()
        {
            allowBlocksToBreakOff = true;
            if (useAntiWooble)
            {
                initialPos = rBody.position;
                initalrotation = rBody.rotation;

                StartCoroutine(EnforceAntiWooble());
            }
        }

        /// <summary>
        /// Queues the body in the Manager's after-load lists, so the Manager sets its kinematic
        /// state after loading.
        /// </summary>
        public void SetConfig(Vector3 structureSize, float stressModifier, float stabilityModifier, bool loose)
        {
            SetSize(structureSize);
            towerStressModifier = stressModifier;
            towerStabilityModifier = stabilityModifier;
            if (loose)
            {

                Manager.Instance.makeNonKinematicAfterLoad.Add( GetComponent<Rigidbody>());
            }
            else
            {
                Manager.Instance.makeKinematicAfterLoad.Add( GetComponent<Rigidbody>());
            }

        }

        /// <summary>
        /// Runs once; later calls return at once. With splitFromTower false, anti-wobble is
        /// enabled. With disableBreaking true, blocks cannot break off until OnLevelStart
        /// re-enables it.
        /// </summary>
        public void Init(bool splitFromTower, bool disableBreaking = false)
        {
            if (inited)
            { 
                return; 
            }

            inited = true;
            directionTransforms = new DestructibleTowerBlock.GridPos[6];
            AddTowerToTowerList();
				 
			directionTransforms[DIRECTION_BACKWARD] =	new DestructibleTowerBlock.GridPos(0,0,1);
			directionTransforms[DIRECTION_DOWN] =		new DestructibleTowerBlock.GridPos(0,-1,0);
			directionTransforms[DIRECTION_FORWARD] = 	new DestructibleTowerBlock.GridPos(0,0,-1);
			directionTransforms[DIRECTION_LEFT] = 		new DestructibleTowerBlock.GridPos(-1,0,0);
			directionTransforms[DIRECTION_RIGHT] = 		new DestructibleTowerBlock.GridPos(1,0,0);
			directionTransforms[DIRECTION_UP] = 		new DestructibleTowerBlock.GridPos(0,1,0);


            // rBody must be set here, before CalculateMass below writes its mass.
            rBody = GetComponent<Rigidbody>();
            RigidBodyManager.Instance.AddListenerOnCollision(rBody, this);
            RigidBodyManager.Instance.AddRigidbody(rBody);

            if (disableBreaking)
            {
                allowBlocksToBreakOff = false;
            }

            if (!splitFromTower)
            {
                useAntiWooble = true;
            }

            // Only towers built from child objects take this path. Towers made by
            // BuildTowerFromCluster already have a grid from SetRawBlockData and blocks placed
            // with SetBlock.
            if (compositeObjects == null)
            {
                objectsInStruct = 0;
                bottomfloor = 1000;

                // Grid size comes from structuredimensions, so SetSize or SetConfig must have run;
                // each axis gets 2 padding cells.
                SetRawBlockData(new DestructibleTowerBlock[ (int)((structuredimensions.x + 2) * (structuredimensions.y + 2) * (structuredimensions.z + 2)) ] );
                DestructibleTowerBlock[] blocks = GetComponentsInChildren<DestructibleTowerBlock>();

				// Lists are sized by all child blocks, including inactive ones skipped below, so
				// capacity is never short.
				SetBlockListSize( blocks.Length );

                for (int iter = 0; iter < blocks.Length; ++iter)
                {
                    if (blocks[iter].gameObject.activeInHierarchy)
                    {
                        bottomfloor = Mathf.Min(bottomfloor, (int)blocks[iter].gridPos.y);
                        SetBlock(blocks[iter]);
                    }
                }
            }


            // Half the wider footprint side plus a quarter, but at least 1: a 4-wide tower gets (4
            // + 0.5) / 2 = 2.25, and a 1-wide tower's 0.75 is raised to 1.
            // EvaluateStructureIntegrity and ForceThresholdMet scale it by the material and tower
            // stability modifiers.
            towerStressThreshold = Mathf.Max((Mathf.Max(structuredimensions.x, structuredimensions.z) + 0.5f) / 2, 1);

            CalculateMass();
            if (objectsInStruct <= minStructSize)
            {
                isSmallStructure = true;
            }

            meshGenerator = GetComponent<DestructibleTowerMeshGen2>();
            // A generator added here builds its mesh at once. An existing one is rebuilt by
            // LateUpdate, because needsMeshRegenerate starts true.
            if (meshGenerator == null)
            {
                meshGenerator = gameObject.AddComponent<DestructibleTowerMeshGen2>();                    
                meshGenerator.RegenerateMesh();
            }
        }

        // optimization, so we don't need to access gridIndex2BlockIndex many times later...
        private void SetNeighbourIndicies(int currentGridIndex)
        {            
			// left / right
			neighboursGridIndex[DIRECTION_RIGHT] = currentGridIndex + 1;
			neighboursGridIndex[DIRECTION_LEFT] = currentGridIndex - 1;

			// up / down
			neighboursGridIndex[DIRECTION_UP] = currentGridIndex + structuredimensionsPaddedX;
			// Y steps by one padded row and z by one padded slice, matching GridPos2GridIndex.
			// With a padded 5x6 face, index 36 has up 41, down 31, backward 66 and forward 6.
			neighboursGridIndex[DIRECTION_DOWN] = currentGridIndex - structuredimensionsPaddedX;

			// forward / back
			neighboursGridIndex[DIRECTION_FORWARD] = currentGridIndex - structuredimensionsPaddedX * structuredimensionsPaddedY;
			neighboursGridIndex[DIRECTION_BACKWARD] = currentGridIndex + structuredimensionsPaddedX * structuredimensionsPaddedY;
        }

        
        /// <summary>
        /// Skips uninitialised towers and platforms, and does nothing while the Manager is missing.
        /// </summary>
        void Update()
        {
            if (!inited || isPlatform || Manager.Instance == null)
            {
                return;
            }
			
            if (!DisableAllUpdates)
            {
                if (lastUpdateTime != Time.time)
                {
                    lastUpdateTime = Time.time;
                    TowersAreSettled = true;
                }

                // Unity defers Destroy to the end of the frame, so the rest of this Update still
                // runs on the empty tower.
                if (objectsInStruct == 0)
                {
                    Destroy(gameObject);
                }

                if (!isPlatform)
                {
                   // Only towers that started larger than minStructSize are broken up when they
                   // shrink to that size.
                   if ( !isSmallStructure)
                    if (objectsInStruct <= minStructSize)
                    {
                        BreakAll();
                    }
                }

                // The tick count moves by one per frame within 1..5, so slow frames make stress
                // take longer to settle instead of taking longer themselves.
                if (FPSTracker.Instance.IsSlow)
                {
                    if (stressTicksPerFrame > stressTicksPerFrameMin)
                        --stressTicksPerFrame;
                }
                else
                {
                    if (stressTicksPerFrame < stressTicksPerFrameMax)
                        ++stressTicksPerFrame;
                }

                // Each tick reads only the previous tick's values, so stability and stress travel
                // one block per tick.
                for (int i = 0; i < stressTicksPerFrame; ++i)
                {
                    propagateStress();
                }
                
                if (!doneProgatingStress)
                {
                    TowersAreSettled = false;
                }                
            }
        }


 


        /// <summary>
        /// Runs once per physics step. Drift from the level-start position between 0.001 and 0.01
        /// units has its velocities zeroed. Larger drift, or a kinematic body, ends anti-wobble.
        /// Example: 0.005 units of drift zeroes velocity, while 0.02 stops the coroutine. The
        /// position itself is not restored.
        /// </summary>
        private IEnumerator EnforceAntiWooble()
        {
            while (useAntiWooble)
            {
                if (!rBody.isKinematic)
                {
                    float d = Vector3.Distance(initialPos, rBody.position);
                    if ( d > antiWobbleThresholdBreak)
                    {
                        useAntiWooble = false;
                    }
                    else if (d > 0.001f)
                    {
                        rBody.velocity = Vector3.zero;
                        rBody.angularVelocity = Vector3.zero;
                    }
                }
                else
                {
                    useAntiWooble = false;
                }
                yield return new WaitForFixedUpdate();
            }
        }

 
        

        /// <summary>
        /// One tick. It first handles pending structure changes (integrity check, split, mass),
        /// then runs three passes over blockList: reset values and find the bottom floor, send
        /// stability and stress to neighbours, then collect the results and detect change.
        /// </summary>
        private void propagateStress()
        {      
            // A settled, unmodified tower does no stress work, but the integrity check queued when
            // it settled still runs in the block below.
            bool skipThisFrame = doneProgatingStress && !structureModified;
            bool skipStressPropagation = structureModified || checkStructureIntegrity;

            bool checkSplit = false;
            if (allowBlocksToBreakOff)
            {
                // The integrity check is queued only when stress settles, so overload is judged on
                // converged values. A pressure break there marks a floor and forces a split check
                // in this same tick.
                if (checkStructureIntegrity)
                {
                    checkStructureIntegrity = false;
                    checkSplit = EvaluateStructureIntegrity();
                    if (checkSplit)
                    {
                        needsMeshRegenerate = true;
                    }

                }

                // Any change ends anti-wobble. Mass and inertia are recomputed after
                // CheckForSplit, because splitting removes blocks from this tower.
                if (structureModified || checkSplit)
                {
                    useAntiWooble = false;
                    bool splitHappened = CheckForSplit();
                    CalculateMass();
                    rBody.ResetCenterOfMass();
                    rBody.ResetInertiaTensor();
                    needsMeshRegenerate = true;

                    // If only the pressure break led here and no split resulted, stress waits for
                    // the next tick; a real modification or a split recomputes it now.
                    skipThisFrame = !structureModified && checkSplit && !splitHappened;

                    structureModified = false;
                }
            }

            if (!calculateStress || skipThisFrame)
            {
                return;
            }
           

			// Pass 1. 100000 starts above any grid y so the true minimum is found.
			int newBottom = 100000;
			for (int blockIter = 0; blockIter < blockListCount; ++blockIter)
            {
                DestructibleTowerBlock block = blockList[blockIter];

                if (block.gridPos.y < newBottom)
                {
                    newBottom = (int)block.gridPos.y;
                }

                // In incremental mode, blocks flagged unchanged keep their values instead of being
                // reset.
                if (!markDirtyBlocks || !dirtyBlockFlags[blockIter])
                {
					Block_NewStressFrame(block.listindex);
                }

            }
		
            bottomfloor = newBottom;
            for (int blockIter = 0; blockIter < blockListCount; ++blockIter)
            {
                DestructibleTowerBlock block = blockList[blockIter];

                // find neighbours
                int neighbourCount = 0;
                int activeDirections = 0;

                DestructibleTowerBlock.GridPos thisGridPos = block.gridPos;
				int gridIndex = block.gridIndex;
				SetNeighbourIndicies(gridIndex);

				// A block is skipped only if it and all its existing neighbours were unchanged;
				// the loop stops at the first changed one.
				if( markDirtyBlocks)
				{
					bool isClean = dirtyBlockFlags[block.listindex];

					// check if self or neighbours are dirty - then we need to propagate
					for (int i = 0; i < 6 && isClean; ++i)
					{
						int index = neighboursGridIndex[i]; 
						if (gridIndex2BlockIndex[index] == -1)
						{
							continue;
						}

						if( !dirtyBlockFlags[ compositeObjects[index].listindex] )
							isClean = false;
					}

					if (isClean )
					{
						continue;
					}
				}

                bool blockIsOnStableGround = IsBlockOnStableGround(block);

                bool specialCaseForBottomFloor = true;
                // A block that received nothing from below and is not on the ground hangs its load
                // on the block under it if there is one. Otherwise it hangs it on the block above,
                // but only when above the bottom floor. Every other block falls through to the
                // stability search.
                if (previousStressBelow[block.listindex] == 0  && !blockIsOnStableGround)
                {
                    if (gridIndex2BlockIndex[neighboursGridIndex[DIRECTION_DOWN]] != -1)
                    {
                        specialCaseForBottomFloor = false;
                        activeDirections |= 1 << DIRECTION_DOWN;
                        ++neighbourCount;
                    }
                    else if( gridIndex2BlockIndex[neighboursGridIndex[DIRECTION_UP]] != -1 && thisGridPos.y > bottomfloor)
                    {
                        specialCaseForBottomFloor = false;
                        activeDirections |= 1 << DIRECTION_UP;
                        ++neighbourCount;
                    }
                }

                if (specialCaseForBottomFloor)
                {
                    // The load goes to the neighbours with the lowest previous stability not above
                    // this block's own, which are the shortest routes to ground. A block still at
                    // 1000 with a block below simply uses down. Down wins ties, though a strictly
                    // lower later neighbour still replaces it. Example: own 3, left 2, right 2,
                    // down 4 gives left and right, with neighbourCount 2.
                    bool canOverrideWithDirectDown = false;
                    float clampStability = previousStability[block.listindex];
                    if (previousStability[block.listindex] == 1000.0f && gridIndex2BlockIndex[neighboursGridIndex[DIRECTION_DOWN]] != -1)
                    {  
			            activeDirections |= 1 << DIRECTION_DOWN;                           
			            ++neighbourCount;
            	    }
                    else
                    {       
						for (int i = 0; i < 6; ++i) // 6 neighbours max
						{
							int index = neighboursGridIndex[i]; 
							if (gridIndex2BlockIndex[index] == -1)
							{
								continue;
							}

							DestructibleTowerBlock neighbour = compositeObjects[index];
        					
							if (clampStability < previousStability[neighbour.listindex] ) 	// clamped
							{
								continue;
							}

							if (blockIsOnStableGround)
							{
								continue;		// nothing can give this guy stability...
							}

							// down overrides anothersituation ( even if they are equal )
							if (i == DIRECTION_DOWN)
							{
                                canOverrideWithDirectDown = true;
                                // remove all other directions
                                activeDirections = 0;
                                activeDirections |= (1 << i);
                                neighbourCount = 1;
                                clampStability = previousStability[neighbour.listindex];
							}
							else if (clampStability > previousStability[neighbour.listindex])
							{
								//clamp distance and zero list
                                activeDirections = 0;
								activeDirections |= (1 << i);
								neighbourCount = 1;
                                clampStability = previousStability[neighbour.listindex];
                            }
                            else if (!canOverrideWithDirectDown && clampStability == previousStability[neighbour.listindex])
                            {//add another direction
                                activeDirections |= (1 << i);
                                ++neighbourCount;
                                clampStability = previousStability[neighbour.listindex];
                            }
                            
                        }
                    }
                }

                // Ground blocks get stability 0, the value all other stability counts up from. In
                // incremental mode it is stored in the down slot so the collection pass picks it
                // up.
                if ( blockIsOnStableGround )
                {
					if( markDirtyBlocks)
					{
						SetDirectionalStability( block.listindex, DIRECTION_DOWN, 0.0f);
					}
					else
					{
                    	currentStability[block.listindex] = 0.0f;
					}
                }
                else if ( gridIndex2BlockIndex[neighboursGridIndex[DIRECTION_DOWN]] == -1 && !blockIsOnStableGround)
                {
                    float stress = blockMat[block.listindex].materialObject.stressModifier  * towerStressModifier;
                    currentStressBelow[block.listindex] = stress;
                }


                // Sends to every existing neighbour: stability one more than this block's, and
                // this block's previous total load split evenly over its neighbourCount load-path
                // neighbours. When neighbourCount is 0 no direction is active, so the quotient is
                // never stored.
                for (int i = 0; i < 6; ++i)
                {
                    int index = gridIndex2BlockIndex[neighboursGridIndex[i]];

                    if (index != -1)
                    {

                        float stress   = (previousStress[blockIter] + previousStressBelow[blockIter] ) / neighbourCount;
                        float stability = previousStability[blockIter] + 1;
						// Writes into the neighbour's slot facing back at this block, so a later
						// tick can replace or clear what this block sent; the collection pass
						// reduces the six slots.
						if( markDirtyBlocks)
						{
							SetDirectionalStability(index, OppositeDirection(i), stability);

							if ((activeDirections & (1 << i)) != 0)
							{
								if( i == DIRECTION_UP)
								{
									currentStressBelow[index] = stress; 		// propgate to neighbours
								}

								SetDirectionalStress(index, OppositeDirection(i), stress);
							}
							else
							{
								if( i == DIRECTION_UP)
								{
									currentStressBelow[index] = 0.0f;
								}
								SetDirectionalStress(index, OppositeDirection(i), 0.0f);
							}
						}
						else
						{
							// Full mode keeps the smallest stability offered, so the closest route
							// to ground wins, and the largest stress sent sideways or down. Load
							// handed up overwrites the neighbour's stress below.
							if (stability <= currentStability[index])
							{
								currentStability[index] = stability;
							}

							if ((activeDirections & (1 << i)) != 0)
							{
								 if (i == DIRECTION_UP)
								 {
								 	currentStressBelow[index] = stress; 		// propgate to neighbours
								 }
								 else
								 if (stress > currentStress[index] )
								 {
									 currentStress[index] = stress;
									 
								 }								
							}
						}
                    }
                }
            }


			bool somethingDirty = false;

            // propogate stability/stress ( closest should win )
            for (int blockIter = 0; blockIter < blockListCount; ++blockIter)
			{
				// Stress takes the largest of the five non-down slots, because the down slot holds
				// load handed up, which is kept as stress below instead. Stability takes the
				// smallest of all six.
				if( markDirtyBlocks)
				{
					currentStress[blockIter] = 0.0f;
					for (int i = 0; i < 6; ++i)
					{
						float s = GetDirectionalStress(blockIter, i);
						if( i != DIRECTION_DOWN && s > currentStress[blockIter])
							currentStress[blockIter] = s;
					}

					currentStability[blockIter] = 1000.0f;
					for (int i = 0; i < 6; ++i)
					{
						float stab = GetDirectionalStability(blockIter, i);
						if( stab <= currentStability[blockIter])
							currentStability[blockIter] = stab;
					}
				}

				// The block component gets this tick's values in both its current and previous
				// fields.
				DestructibleTowerBlock block = blockList[blockIter];
				block.currentStress = currentStress[blockIter];
				block.currentStressBelow = currentStressBelow[blockIter];
				block.currentStability = currentStability[blockIter];

				block.previousStress = currentStress[blockIter];
				block.previousStressBelow = currentStressBelow[blockIter];
				block.previousStability = currentStability[blockIter];

				// A changed block is flagged false, so it and its neighbours are processed again
				// next tick in incremental mode.
				if( Block_DidStressValuesChange(blockIter))
				{
					dirtyBlockFlags[blockIter] = false;
					somethingDirty = true;
				}
				else
				{
					dirtyBlockFlags[blockIter] = true;
				}
                    

				
			}

			if( !doneProgatingStress && somethingDirty)
			{
				++framesSpentPropagating;
			}
			else if (doneProgatingStress && somethingDirty)
			{
				framesSpentPropagating = 0;
			}

			// Settling queues the integrity check for the next tick.
			doneProgatingStress = !somethingDirty;
			if(doneProgatingStress)
			{
				checkStructureIntegrity = true;
			}
        }

		private float GetDirectionalStress(int blockListIndex, int dir)
		{
			// Six consecutive slots per list position: block 2, direction LEFT (2) is element 14.
			return directionalStress[blockListIndex * 6 + dir];
		}

		private void SetDirectionalStress( int blockListIndex, int dir, float value)
		{
			directionalStress[blockListIndex * 6 + dir] = value;
		}

		private float GetDirectionalStability(int blockListIndex, int dir)
		{
			return directionalStability[blockListIndex * 6 + dir];
		}

		private void SetDirectionalStability( int blockListIndex, int dir, float value )
		{
			directionalStability[blockListIndex * 6 + dir] = value;
		}

        private void HandleMeshRendering()
        {

            if (needsMeshRegenerate)
            {
                RegenerateMeshNow();
            }
        }

        /// <summary>
        /// Clears the flag, then rebuilds through meshGenerator, which Init assigns.
        /// </summary>
        public void RegenerateMeshNow()
        {
            needsMeshRegenerate = false;
            Vector3 viewAxis = Camera.main.gameObject.transform.forward.normalized;

            meshGenerator.RegenerateMesh();
        }

        /// <summary>
        /// Runs after every Update, so the rebuilt mesh reflects blocks removed earlier in the
        /// frame.
        /// </summary>
        void LateUpdate()
        {
            if (!inited)
            {
                return;
            }
            HandleMeshRendering();
        }

        /// <summary>
        /// A block's capacity is the threshold times the material and tower stability modifiers,
        /// minus stress and stress below. Blocks at zero or less shatter if HandleForce with 10000
        /// returns true; otherwise, if off the ground, they become candidates. The lowest-capacity
        /// candidate, with ties going to the one farther from ground, gets PressureBreakAt.
        /// Example: threshold 1.75, modifiers 1, stress 1.0 and stress below 0.8 give -0.05.
        /// </summary>
        private bool EvaluateStructureIntegrity()
        {
            DestructibleTowerBlock worstOffender = null;
            float worstC = 0;
			float worstStability = -99999.0f;


            for (int i = 0; i < blockListCount; ++i)
            {
                DestructibleTowerBlock block = blockList[i];
                float c = (towerStressThreshold * blockMat[i].materialObject.stabiltyModifier * towerStabilityModifier) - currentStress[i] - currentStressBelow[i];

                if ( c  <= 0)
                {
		            if (blockMat[block.listindex].HandleForce (10000.0f, gameObject, false, 0.0f, false)) 
                    {
                        BreakAway(block, gameObject, true );
                    }
                    else if (!IsBlockOnStableGround(block))
                    {
                        // The sentinel test accepts the first candidate whatever its capacity.
                        if (worstStability == -99999.0f || c < worstC || ( worstC == c && currentStability[i] > worstStability))
                        {
                            worstOffender = block;
                            worstC = c;
							worstStability = currentStability[worstOffender.listindex];
                        }
                    }
                }
            }

            if (worstOffender != null && cantopple)
            {
                PressureBreakAt (worstOffender);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flips within each pair: 4 (FORWARD) gives 5, and 3 (RIGHT) gives 2.
        /// </summary>
        private int OppositeDirection(int d)
        {
            if (d % 2 == 0)
            {
               return d + 1;
            }
            else
            {
               return d - 1;
            }
            
        }

        private void SetBlock(DestructibleTowerBlock block)
        {
            SetBlock(block, block.gridPos);
        }


		/// <summary>
		/// Adds 1 to each coordinate for the padding border, then computes x + y*paddedX +
		/// z*paddedX*paddedY. For a 3x4x2 tower, (0,0,0) gives 1 + 5 + 30 = 36. GetBlock and
		/// SetBlock use the same formula.
		/// </summary>
		public int GridPos2GridIndex( DestructibleTowerBlock.GridPos pos )
		{
			return (int)(pos.x + 1 + (pos.y + 1) * (structuredimensions.x + 2) + (pos.z + 1) * ((structuredimensions.x + 2) * (structuredimensions.y + 2)));
		}


        /// <summary>
        /// A non-null block is added to an empty cell; null removes the block in the cell. Adding
        /// appends to blockList. Removing moves the last list entry and its per-block values into
        /// the hole so the list stays compact, then marks the removed cell's neighbours as changed.
        /// The grid cell is written in every case.
        /// </summary>
        private void SetBlock(DestructibleTowerBlock block, DestructibleTowerBlock.GridPos pos)
        {
            int gridIndex = (int)(pos.x + 1 + (pos.y + 1) * (structuredimensions.x + 2) + (pos.z + 1) * ((structuredimensions.x + 2) * (structuredimensions.y + 2)));
            int blockListIndex = gridIndex2BlockIndex[gridIndex];

            if (block != null && blockListIndex == -1)
            {	   
                // listindex equals blockListCount here, since objectsInStruct and blockListCount
                // move together.
                block.listindex = objectsInStruct;
				block.gridIndex = gridIndex;

                blockList[blockListCount] = block;
				gridIndex2BlockIndex[gridIndex] = blockListCount;

				blockMat[objectsInStruct] = block.GetComponent<BlockMaterial>();

                ++blockListCount;
                ++objectsInStruct;
            }
            else if (block == null && blockListIndex != -1)
            {
				// Swap-removal: a block in slot 2 of 5 is replaced by the one in slot 4, which
				// takes listindex 2.
				blockMat[blockListIndex] = blockMat [ objectsInStruct-1];
				blockMat [objectsInStruct-1] = null;


				blockList[blockListIndex] = blockList[objectsInStruct - 1];
				blockList[blockListIndex].listindex = blockListIndex;

				currentStress [blockListIndex] = currentStress [objectsInStruct - 1];
				previousStress [blockListIndex] = previousStress [objectsInStruct - 1];

				currentStability [blockListIndex] = currentStability[objectsInStruct - 1];
				previousStability [blockListIndex] = previousStability [objectsInStruct - 1];

				currentStressBelow [blockListIndex] = currentStressBelow [objectsInStruct - 1];
				previousStressBelow [blockListIndex] = previousStressBelow [objectsInStruct - 1];

				if (markDirtyBlocks) {
					for (int iter = 0; iter < 6; ++iter) {
						SetDirectionalStress (blockListIndex, iter, GetDirectionalStress (objectsInStruct - 1, iter));
						SetDirectionalStability (blockListIndex, iter, GetDirectionalStability (objectsInStruct - 1, iter));
					}
				}



				// The order matters when the removed block is itself the last entry: its map entry
				// first points at its own slot, then the next line sets it to -1.
				gridIndex2BlockIndex [blockList [objectsInStruct - 1].gridIndex] = blockListIndex;
				gridIndex2BlockIndex[gridIndex] = -1;

                --blockListCount;
                --objectsInStruct;

                SetNeighbourIndicies(gridIndex);

				// Neighbours lose what the removed block sent them: their facing slots go back to
				// 0 stress and 1000 stability, and they are flagged changed so the next tick
				// revisits them.
				if( markDirtyBlocks ) {
					bool blockWasClean = dirtyBlockFlags [blockListIndex];
					for (int iter = 0; iter < 6; ++iter) {
						int index = neighboursGridIndex [iter];
						if (gridIndex2BlockIndex [index] == -1) {
							continue;
						}
						int blockIndex = compositeObjects [index].listindex;
						dirtyBlockFlags [blockIndex] = false;
						SetDirectionalStress (blockIndex, OppositeDirection (iter), 0.0f);
						SetDirectionalStability (blockIndex, OppositeDirection (iter), 1000.0f);
					}
				}
            }


            compositeObjects[gridIndex] = block;
        }


        /// <summary>
        /// Coordinates must lie within -1..size on each axis, the padded range, to index the array.
        /// </summary>
        private DestructibleTowerBlock GetBlock(DestructibleTowerBlock.GridPos pos)
        {
            int gridIndex = (int)(pos.x + 1 + (pos.y + 1) * (structuredimensions.x + 2) + (pos.z + 1) * ((structuredimensions.x + 2) * (structuredimensions.y + 2)));
                    
            return compositeObjects[gridIndex];
        }

        private DestructibleTowerBlock GetBlock(int x, int y, int z)
        {
            int gridIndex = (int)(x + 1 + (y + 1) * (structuredimensions.x + 2) + (z + 1) * ((structuredimensions.x + 2) * (structuredimensions.y + 2)));

            return compositeObjects[gridIndex];
        }

        private DestructibleTowerBlock GetBlock(int index)
        {
             return compositeObjects[index];
        }

        /// <summary>
        /// Moves from the given block to neighbours with lower previous stability, skipping ground
        /// blocks. Because sel changes inside the loop, each later neighbour is compared with the
        /// current pick. The pick receives HandleForce with its own load and shatters if that
        /// returns true; its whole floor is marked for splitting either way.
        /// </summary>
        private void PressureBreakAt(DestructibleTowerBlock breakOnPiece)
        {
            DestructibleTowerBlock sel = breakOnPiece;

            for (int i = 0; i < directionTransforms.Length; i++)
            {
                DestructibleTowerBlock.GridPos pos = breakOnPiece.gridPos + directionTransforms[i];
                DestructibleTowerBlock b = GetBlock(pos);

                if (b != null)
                {
                    if (previousStability[sel.listindex] > previousStability[b.listindex])
                    {
                        if (!IsBlockOnStableGround(b))
                        {//make sure not to break onto the floor
                            sel = b;
                        }
                    }
                }
            }
            if (sel != null)
            {     
				if( blockMat[sel.listindex].HandleForce (previousStress[sel.listindex] + previousStressBelow[sel.listindex], gameObject, false, 0.0f, false)) 
                {
                    BreakAway(sel, gameObject, true  );
                }

                SplitOnFloor(sel.gridPos);
            }
        }

        /// <summary>
        /// Marks every block on the floor at gridPos.y, plus all children of any grouped block
        /// there. CheckForSplit's flood fill then will not cross from that floor to the floor
        /// below, so the part above can separate. CheckForSplit clears the marks at its end.
        /// </summary>
        private void SplitOnFloor(DestructibleTowerBlock.GridPos gridPos)
        {
            bool allowBreakOff = false;
            for (int x = 0; x < structuredimensions.x; x++)
            {
                for (int z = 0; z < structuredimensions.z; z++)
                {
                    DestructibleTowerBlock b = GetBlock(x, (int)gridPos.y, z);
                    if (b != null)
                    {
                        b.markedForSplit = true;

                        if (b.blockGrouping)                        
                        {
                            DestructibleTowerBlock[] children = b.blockGrouping.children;						
							for (int i = 0; i < children.Length; i++)							
							{
								children [i].markedForSplit = true;
							}
                        }
                        else
                        {
                            allowBreakOff = true;
                        }
                    }
                }
            }

            // If every block on the layer is grouped, the block at gridPos, if still there, is
            // loosened instead.
            if (!allowBreakOff && GetBlock(gridPos) != null)
            {
                BreakAway(GetBlock(gridPos), gameObject );
            }

        }

        /// <summary>
        /// Static list that is filled and read within a single CheckForSplit call.
        /// </summary>
        private static List<ClusterInfo> clusterList = new List<ClusterInfo>();


        /// <summary>
        /// Grid-space bounding box, size and ground contact of one connected set of blocks. Min
        /// starts at 1000 and max at 0, so the first block added sets both.
        /// </summary>
        private class ClusterInfo
        {
            public int clusterId;

            public int minX = 1000;
            public int minY = 1000;
            public int minZ = 1000;

            public int maxX;
            public int maxY;
            public int maxZ;

            public int numberOfBlocks;

            public bool onStableGround;
			public ClusterInfo(int clusterId) { this.clusterId = clusterId; }
            /// <summary>
            /// Also stamps the block with this cluster's id, which is what marks it visited for the
            /// flood fill.
            /// </summary>
            public void AddBlock(DestructibleTowerBlock block)
            {
                ++numberOfBlocks;
                block.clusterId = clusterId;
                if (block.gridPos.x < minX) minX = (int) block.gridPos.x;
                if (block.gridPos.y < minY) minY = (int)block.gridPos.y;
                if (block.gridPos.z < minZ) minZ = (int)block.gridPos.z;

                if (block.gridPos.x > maxX) maxX = (int)block.gridPos.x;
                if (block.gridPos.y > maxY) maxY = (int)block.gridPos.y;
                if (block.gridPos.z > maxZ) maxZ = (int)block.gridPos.z;
                if (block.structure.IsBlockOnStableGround(block))
                {
                    onStableGround = true;
                }
            }
        }
		/// <summary>
		/// Expects every block's clusterId to be -1 on entry, which the loop at the end restores.
		/// Each unvisited block seeds a flood fill that becomes a new cluster. The biggest cluster
		/// (the first one on ties) stays in this tower, and every other cluster is moved out.
		/// Returns true when two or more clusters were found.
		/// </summary>
		private bool CheckForSplit()
        {
		    clusterList.Clear();

            ClusterInfo buildingCluster = new ClusterInfo(0);
			ClusterInfo biggestCluster = null;

		    for (int iter = 0; iter < blockListCount; ++iter)
            {
                DestructibleTowerBlock block = blockList[iter];
			    if (block.clusterId == -1)
                 {
                      floodFillScanlineStack(block.gridPos, block.gridIndex, buildingCluster);
				      clusterList.Add(buildingCluster);					
                    
                      if ( biggestCluster == null || biggestCluster.numberOfBlocks < buildingCluster.numberOfBlocks)
                      {
						  biggestCluster = buildingCluster;
                      }
                          
						buildingCluster = new ClusterInfo(clusterList.Count);
                }
            }
            // A single cluster is also processed when the kinematic tower no longer touches stable
            // ground. The loop then builds nothing, since that cluster is the biggest, and only
            // the kinematic state is updated.
            if ((clusterList.Count > 1) || (clusterList.Count == 1 && rBody.isKinematic && !clusterList[0].onStableGround ))
            {
				for (int i = 0; i < clusterList.Count; ++i)
                {
					// A moved cluster stays kinematic only if it reaches the bottom floor of a
					// kinematic original.
					if( biggestCluster != clusterList[i])
						BuildTowerFromCluster(this, clusterList[i], clusterList[i].minY == bottomfloor && rBody.isKinematic );                    
                }
				// The same rule decides whether this tower, which keeps the biggest cluster, stays
				// kinematic.
				rBody.isKinematic = biggestCluster.minY == bottomfloor && rBody.isKinematic;
				rBody.WakeUp(); 
            }



		    // Clears split marks and cluster ids on the blocks still in this tower so the next
		    // call starts clean.
		    for (int iter = 0; iter < blockListCount; ++iter)
            {
                DestructibleTowerBlock block = blockList[iter];
				block.markedForSplit = false; 
                block.clusterId = -1;				
            }

            return (clusterList.Count >= 2);
        }
        //http://en.wikipedia.org/wiki/Flood_fill
		private static int[] pointStack = new int[16 * 16 * 16];

        /// <summary>
        /// Scanline flood fill over grid indices. Each popped index is walked back along x to the
        /// start of its run, then forward, and every unvisited block in the run joins the cluster.
        /// At each run cell, the neighbours at -paddedX, +paddedX, +slice and -slice are checked.
        /// One seed is pushed per stretch of open neighbours, tracked by the span flags, and steps
        /// that cross a marked floor are not seeded.
        /// </summary>
        private void floodFillScanlineStack(DestructibleTowerBlock.GridPos startPos, int startGridIndex, ClusterInfo cluster)
        {  
            int pointStackTop = 0;

            int y;
            int x = structuredimensionsX;
			int y0 = structuredimensionsY;
			int z = structuredimensionsZ;


			pointStack[pointStackTop] = startGridIndex; 	pointStackTop++;
				
            while (pointStackTop > 0)
            {
                pointStackTop--;
                int startpx = pointStack[pointStackTop];

                // part 1
                y = startpx;
                // y holds a grid index, not a coordinate, so y-- moves one cell in x. Padding
                // cells map to -1, so the walk stops at the tower edge.
                while (true)
                {
                    int dblock = gridIndex2BlockIndex[y];
                    if (dblock == -1)
                    {
                        // outside the structure
                        break;
                    }
                    DestructibleTowerBlock block = blockList[dblock];
					if (block.clusterId != -1)
                    {
                        break;
                    }
                    y--;
                }
                // Steps back onto the first block of the run.
                ++y;

				bool spanLeft, spanRight, spanUp, spanDown;

				spanUp = spanDown = spanLeft = spanRight = false;
                // part 2
                while (true)
                {
                    int dblock = gridIndex2BlockIndex[y];
                    if (dblock == -1)
                    {
                        // outside the structure
                        break;
                    }
                    DestructibleTowerBlock block = blockList[dblock];
                    if (block.clusterId != -1 )
                    {
                        break;
                    }
                    // AddBlock sets clusterId, which stops both this run loop and later pops at
                    // blocks already added.
                    cluster.AddBlock(block);

                    int northgrid = y - structuredimensionsPaddedX;
                    int northgridinfo = gridIndex2BlockIndex[northgrid];

                    if ((!spanLeft) && northgridinfo != -1 && blockList[northgridinfo].clusterId == -1 && !CrossedMarkedBlock(block, blockList[northgridinfo]))
                    {
					    pointStack[pointStackTop] = northgrid; 	++pointStackTop;
					    spanLeft = true;
                    }
                    else if (spanLeft)
                    {
                        if (northgridinfo == -1 || blockList[northgridinfo].clusterId == -1)
                        {
                            spanLeft = false;
                        }
                    }
                    northgrid = y + structuredimensionsPaddedX;
                    northgridinfo = gridIndex2BlockIndex[northgrid];

                    if ((!spanRight) && northgridinfo != -1 && blockList[northgridinfo].clusterId == -1 && !CrossedMarkedBlock(block, blockList[northgridinfo]))
                    {                        
					    pointStack[pointStackTop] = northgrid; 	++pointStackTop;
					    spanRight = true;
                    }
                    else if (spanRight)
                    {
                        if (northgridinfo == -1 || blockList[northgridinfo].clusterId == -1)
                        {
                            spanRight = false;
                        }
                    }
                    northgrid = y + structuredimensionsPaddedX * structuredimensionsPaddedY;
                    northgridinfo = gridIndex2BlockIndex[northgrid];

                    if ((!spanUp) && northgridinfo != -1 && blockList[northgridinfo].clusterId == -1 && !CrossedMarkedBlock(block, blockList[northgridinfo]))
                    {                        
					    pointStack[pointStackTop] = northgrid; 	++pointStackTop;
					    spanUp = true;
                    }
                    else if (spanUp)
                    {
                        if (northgridinfo == -1 || blockList[northgridinfo].clusterId == -1)
                        {
                            spanUp = false;
                        }
                    }

					northgrid = y - structuredimensionsPaddedX * structuredimensionsPaddedY;
					northgridinfo = gridIndex2BlockIndex[northgrid];

                    if ((!spanDown) && northgridinfo != -1 && blockList[northgridinfo].clusterId == -1 && !CrossedMarkedBlock(block, blockList[northgridinfo]))
                    {                        
					    pointStack[pointStackTop] = northgrid; 	++pointStackTop;
					    spanDown = true;
                    }
                    else if (spanDown)
                    {
						if (northgridinfo == -1 || blockList[northgridinfo].clusterId == -1)
                        {
						    spanDown = false;
                        }
                    }

					y++;
                }
            }
        }


        /// <summary>
        /// Blocks with equal marks can always be joined. Moving into a marked block is allowed only
        /// if it lies lower, and moving out of one only if the target lies higher. With floor 3
        /// marked, floors 4 and 3 join but floors 2 and 3 never do, so the split line sits under
        /// the marked floor.
        /// </summary>
        private bool CrossedMarkedBlock(DestructibleTowerBlock currentBlock, DestructibleTowerBlock nextBlock)
        {
            if (currentBlock.markedForSplit == nextBlock.markedForSplit)
            {            
                return false;
            }
            if (nextBlock.markedForSplit)
            {
                return currentBlock.gridPos.y <= nextBlock.gridPos.y;
            }
            else if (currentBlock.markedForSplit)
            {
                return currentBlock.gridPos.y >= nextBlock.gridPos.y;
            }
            return false;
        }


		/// <summary>
		/// Loosens blocks until none are left. Each BreakAway removes slot 0's block, or its whole
		/// group, and a swap refills slot 0.
		/// </summary>
		public void BreakAll()
		{
			while(blockListCount > 0)
            {
                BreakAway(blockList[0],  gameObject );
            }
		}



		/// <summary>
		/// Counter shared by all towers that numbers the names of generated structure objects.
		/// </summary>
		static int nextGenID = 0;

        /// <summary>
        /// Moves one cluster out of this tower. Clusters of minStructSize blocks or fewer are
        /// loosened block by block. Larger ones become a new tower with its own object, grid,
        /// Rigidbody and PhysicsPlayback, placed at the cluster's minimum corner and given the
        /// original's last recorded velocity.
        /// </summary>
        private void BuildTowerFromCluster(DestructibleTower original, ClusterInfo cluster, bool kinematic)
        {
            original.needsMeshRegenerate = true;

            if (!isPlatform)
            {
                if (cluster.numberOfBlocks <= minStructSize)
                {
                    for (int iter = 0; iter < blockListCount; ++iter)
                    {
                        DestructibleTowerBlock blockobject = blockList[iter];
                        if (blockobject.clusterId == cluster.clusterId && blockobject.structure == original)
                        {
		                    original.BreakAway(blockobject,  gameObject );
		                    --iter; // removes from the blockList
                        }
                    }
                    return; // DONE!
                }
            }



            GameObject go = new GameObject("Generated Structure" + nextGenID);
            ++nextGenID;

            DestructibleTower tower = go.AddComponent<DestructibleTower>();
            // The grid is the cluster's bounding box plus one padding cell per side: a cluster
            // spanning x 2..4 is 3 wide and gets 3 + 2 = 5 cells on that axis.
            tower.SetRawBlockData(new DestructibleTowerBlock[(cluster.maxX - cluster.minX + 3) * (cluster.maxY - cluster.minY + 3) * (cluster.maxZ - cluster.minZ + 3)]);
            // Sized by the original's block count, which is at least the cluster's, because
            // SetBlock cannot grow the lists.
            tower.SetBlockListSize( original.blockListCount);

            // splitFrom is carried over, so it names the first tower of a chain of splits.
            if (original.splitFrom != null)
            {
                tower.splitFrom = original.splitFrom;
            }
            else
            {
                tower.splitFrom = original;
            }

            tower.calculateStress = original.calculateStress;

            tower.SetSize(new Vector3(cluster.maxX - cluster.minX + 1, cluster.maxY - cluster.minY + 1, cluster.maxZ - cluster.minZ + 1));
            // Places the new tower's origin at the cluster's minimum grid corner, scaled by 0.5 in
            // the original's local space, with the original's rotation.
            Vector3 originpos = original.transform.TransformPoint(new Vector3(cluster.minX, cluster.minY, cluster.minZ) * 0.5f);
            tower.destroyOnBreakAway = original.destroyOnBreakAway;


            tower.transform.SetParent(null);
            tower.transform.position = originpos;
            tower.transform.rotation = original.transform.rotation;
            tower.towerStressModifier = original.towerStressModifier;
			tower.towerStabilityModifier = original.towerStabilityModifier;

            Rigidbody originalRigidbody = original.rBody;
            for (int i = 0; i < tower.gridIndex2BlockIndex.Length; i++)
            {
                tower.gridIndex2BlockIndex[i] = -1;
            }

            // Matching blocks leave this tower's list by swap-removal, so iter is stepped back to
            // recheck the slot that received the last block.
            for (int iter = 0; iter < blockListCount; ++iter)
            {
                DestructibleTowerBlock blockobject = blockList[iter];
                if (blockobject.clusterId == cluster.clusterId)
                {
                    --iter;
                    original.SetBlock(null, blockobject.gridPos); // setting to null removes it from the blockList

                    DestructibleTowerBlock.GridPos oldPos = blockobject.gridPos;
                    DestructibleTowerBlock.GridPos towerPos = new DestructibleTowerBlock.GridPos(oldPos.x - cluster.minX, oldPos.y - cluster.minY, oldPos.z - cluster.minZ);
                    tower.SetBlock(blockobject, towerPos);
                    // Each block is re-initialised with its new tower and coordinates. A group is
                    // re-initialised only once, when its first child arrives.
                    blockobject.Init(tower, blockobject.blockGrouping, towerPos.x, towerPos.y, towerPos.z);
                    if (blockobject.blockGrouping && blockobject.blockGrouping.structure != tower)
                    {
                        blockobject.blockGrouping.Init(tower);
                    }

                }
            }
             
            // The original's mass, centre of mass and inertia are updated for the blocks it lost.
            original.CalculateMass();
            originalRigidbody.ResetCenterOfMass();
            originalRigidbody.ResetInertiaTensor();


                // The Rigidbody exists before Init, so Init's GetComponent finds it and
                // CalculateMass can set its mass. Init(true) leaves anti-wobble off, and because a
                // grid is already set, Init does not scan child blocks.
                tower.rBody = go.AddComponent<Rigidbody>();
                tower.CalculateMass();
                tower.rBody.interpolation = RigidbodyInterpolation.Interpolate;
                tower.rBody.isKinematic = kinematic;
            
			tower.rBody.WakeUp ();
			tower.Init(true);


            // Copies the original's last recorded velocities so the new piece carries on with the
            // original's motion instead of starting at rest.
            PhysicsPlayback physPlayback = go.AddComponent<PhysicsPlayback>();
            physPlayback.lastAngularVelocity = original.physPlayback.lastAngularVelocity;
            physPlayback.lastVelocity = original.physPlayback.lastVelocity;
            physPlayback.Awake();
            tower.rBody.velocity = original.physPlayback.lastVelocity;
            tower.rBody.angularVelocity = original.physPlayback.lastAngularVelocity;
            
            physPlayback.SaveState();

            BlockSfxListener.instance.RegisterNewTower(tower);

            if (!kinematic)
            {
                RigidBodyManager.Instance.WakeBodies();
            }
        }

        /// <summary>
        /// Removes a block, or its whole group, from this tower and either destroys it or turns it
        /// into a free body. Returns the loose object for loosened ungrouped blocks, and null for
        /// destroyed blocks, groups, platforms and blocks of other towers. Every path that removes
        /// blocks marks the structure modified, so the next tick rechecks splits and mass.
        /// </summary>
        public GameObject BreakAway(DestructibleTowerBlock breakable, GameObject src, bool destroy = false, bool playSound=true, bool zoneDestroyed = false)
        {
            if (breakable.structure != this || isPlatform)
                return null;

            if (breakable.blockGrouping)
            {
                StructureWasModified();
                DestructibleTowerBlock[] children = breakable.blockGrouping.children;


                if (destroy)
                {
                    DestructibleTowerBlockGroup grouping = breakable.blockGrouping;

                    // The first loop takes every child out of the grid and unlinks it; only then
                    // does the second loop destroy them.
                    for (int i = 0; i < children.Length; i++)
                    {
						children[i].blockMat.HandleForce(1000.0f, src, true, 0.0f, false);
						SetBlock(null, children[i].gridPos);
                        children[i].structure = null;



                        children[i].blockGrouping = null;
                    }

                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].DestroyBlock(src, playSound);
                    }
                    Destroy(grouping.gameObject);
                }
                else
                {
                    Rigidbody r = breakable.blockGrouping.gameObject.AddComponent<Rigidbody>();
                    float mass = 0;
                    // Each child's mass is read before SetBlock removes it, because removal swaps
                    // another block into its list slot and blockMat entries move with it.
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].structure = null;
						mass += Block_GetMass(children[i].listindex);
						SetBlock(null, children[i].gridPos);

                        MeshRenderer mr;
                        mr=children[i].GetComponent<MeshRenderer>();
                        if(mr){
                            mr.enabled = true;
                        }
                    }


                    RigidBodyManager.Instance.AddRigidbody(r);
                    r.mass = mass;
                    r.WakeUp();
                    // The freed group inherits the tower's current velocity and spin.
                    r.velocity = rBody.velocity;
                    r.angularVelocity = rBody.angularVelocity;
                    r.interpolation = RigidbodyInterpolation.Interpolate;


                    breakable.blockGrouping.playBack.enabled = true;
                    breakable.blockGrouping.playBack.SaveState();
                    breakable.blockGrouping.structure = null;
                    breakable.blockGrouping.transform.SetParent(null);
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].structure = null;
                        if (onBlockLoosened != null)
                            onBlockLoosened(children[i]);
                    }
                }
            }
            else
            {
                StructureWasModified();
                if (destroy)
                {
					SetBlock(null, breakable.gridPos);
                    breakable.structure = null;
                    breakable.DestroyBlock(src, playSound);

                }
                else
                {
                    // Listeners see the block while it is still part of the tower.
                    if (onBlockLoosened != null)
                        onBlockLoosened(breakable);

                    if (usePooledBlocks)
                    {
                        LooseBlock looseBlock = breakable.ActivateLooseBlock();
                        RigidBodyManager.Instance.AddRigidbody(looseBlock.rBody);
                        breakable.structure = null;
						SetBlock(null, breakable.gridPos);
                        breakable.transform.position = new Vector3(100f, 100f, 100f);
                        breakable.boxColl.enabled = false;
                        breakable.DestroyBlock(src, playSound);


                        return looseBlock.gameObject;
                    }

                    breakable.transform.SetParent(null);
                    Rigidbody r = breakable.gameObject.AddComponent<Rigidbody>();
					// Mass is read before SetBlock removes the block, because its listindex is
					// stale afterwards.
					r.mass = Block_GetMass(breakable.listindex);
                    r.WakeUp();
                    RigidBodyManager.Instance.AddRigidbody(r);

                    r.velocity = rBody.velocity;
                    r.angularVelocity = rBody.angularVelocity;
                    r.GetComponent<PhysicsPlayback>().SaveState();
                    r.interpolation = RigidbodyInterpolation.Interpolate;


                    breakable.brokeAway = true;


					SetBlock(null, breakable.gridPos);
                    MeshRenderer mr;
                    mr=breakable.GetComponent<MeshRenderer>();
                    if(mr){
                        ((Renderer)breakable.GetComponent<MeshRenderer>()).enabled = true;
                    }

                    breakable.structure = null;

                    return breakable.gameObject;
                }
            }

            return null;
        }



        /// <summary>
        /// Breaks the block with sound on, then pushes the freed piece: the group's Rigidbody for
        /// grouped blocks, otherwise the returned object's Rigidbody.
        /// </summary>
        public GameObject BreakAway(DestructibleTowerBlock block, GameObject src, bool destoryBlock, Vector3 applyForce, ForceMode forceMode)
        {
            GameObject breakAway = BreakAway(block, src, destoryBlock, true);
            if (block.blockGrouping)
            {
                block.blockGrouping.GetComponent<Rigidbody>().AddForce(applyForce, forceMode);
            }
            else
            {
                breakAway.GetComponent<Rigidbody>().AddForce(applyForce, forceMode);
            }

            return breakAway;
        }

        /// <summary>
        /// A hit from the score area's destroy zone counts as zone-destroyed and skips the
        /// HandleForce call. A player ball elsewhere first passes a force of 10000 to the block
        /// material. Either way, the block is destroyed through BreakAway.
        /// </summary>
        public void DestroyBlock(DestructibleTowerBlock block, GameObject src, bool playDestroySound = true)
        {
            bool fromScore = src == Manager.Instance.scoreArea.destroyZone;


            PlayerBall ctrl;
            ComponentCacher.GetPlayerBall (src.GetInstanceID(), out ctrl);





            if (ctrl && !fromScore)
            {
				blockMat[block.listindex].HandleForce(10000.0f, src, true, 0.0f, false);
            }
            BreakAway(block, src,  true, playDestroySound, fromScore); //zone destroyed
        }

        /// <summary>
        /// Returns null for blocks of other towers and for a ball source whose throwable does not
        /// exceed the block's tier threshold. Otherwise, a HandleForce of 1000 that returns true
        /// destroys the block; if not, an impulse of force.magnitude at or above the material
        /// density loosens it. Example: density 5 and magnitude 6 leave -1, so the block is
        /// loosened.
        /// </summary>
        public GameObject ReceiveExplosiveForce(DestructibleTowerBlock block, Vector3 force, GameObject src, bool triggerSpecials, float effectDelay = 0.0f)
        {
            if (block.structure == null || block.structure != this)
            {
                return null;
            }

            PlayerBall ball = null ;

		    if ( ComponentCacher.GetPlayerBall (src.GetInstanceID(), out ball) && !GameMaterialTypesLookup.Instance.globalTierConfig.exceedsRequiredUpgradeThreshold(block.blockMat, ball.throwable) )
		    {
			    return null;
		    }


			if (blockMat[block.listindex].HandleForce(1000.0f, src, triggerSpecials, effectDelay, false))
            {
                return BreakAway(block, src, true  );
            }
            if (ForceThresholdMet(block.listindex, false, true,  force.magnitude, ball != null, ball) <= 0)
            {
                return BreakAway(block, src, false  );
            }
            return null;
        }


		/// <summary>
		/// Returns the remaining margin; 0 or less means the force breaks the block. Internal
		/// stress uses the integrity capacity, impulses compare with density, and other forces
		/// compare with forceBreakThreshold times adherence. Example: adherence 2 and force 2.5
		/// give -0.5. A ball below the tier threshold gets 1000, so the threshold is not met.
		/// </summary>
		public float ForceThresholdMet(int listindex, bool internalStress, bool impluse, float force, bool fromBall, PlayerBall ball)
        {
			if( internalStress)
			{
				return (towerStressThreshold * this.blockMat[listindex].materialObject.stabiltyModifier * towerStabilityModifier) - force;
			}            

			BlockMaterial blockMat = this.blockMat[listindex];
			if( fromBall && !GameMaterialTypesLookup.Instance.globalTierConfig.exceedsRequiredUpgradeThreshold(blockMat, ball.throwable) )
			{
				return 1000;
			}

			if( impluse )
			{
				return blockMat.density - force;
			}
			else
			{
				return forceBreakThreshold * blockMat.adherence-force;
			}
		}

        /// <summary>
        /// Ground contact means sitting at or below bottomfloor, or being flagged againstPlatform.
        /// </summary>
        private bool IsBlockOnStableGround(DestructibleTowerBlock b)
        {
            return b.gridPos.y <= bottomfloor || b.againstPlatform;
        }

        private void RigidBodyManagerOnCollision(RigidBodyManager.OnCollisionDataAll collisionDataAll)
        {            
        }

        /// <summary>
        /// Ignored until Init has run and while breaking is off. Sorts the hit into ball, other
        /// tower or anything else, and passes the first contact's own collider so the hit block can
        /// be found.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {        
            if (!allowBlocksToBreakOff || !inited || rBody == null || isPlatform )
            {
                return;
            }

            // A hard hit, with impulse over 0.5, ends anti-wobble so the tower can move freely.
            if (useAntiWooble)
            {
                if (collision.impulse.magnitude > 0.5f)
                {
                    useAntiWooble = false;
                }
            }


            PlayerBall playerBall;
            if (ComponentCacher.GetPlayerBall(ComponentCacher.UnityObj2ID(collision.gameObject), out playerBall))
            {
                // we were hit by a ball
                float impactForce = RigidBodyManager.ComputeBallImpactForce(rBody, collision);
                HandleGeneralCollision(impactForce, collision.contacts[0].thisCollider, collision.collider, playerBall.CollisionRadius, false, 1.0f, true);
            }
            else
            {
                float impactForce = RigidBodyManager.ComputeImpactForce(rBody, collision);                
                DestructibleTower colliderTower;
                // Tower on Tower impact - smarter rules
                if (ComponentCacher.GetDestructibleTower(ComponentCacher.UnityObj2ID(collision.gameObject), out colliderTower) && !colliderTower.isPlatform)
                {
                    HandleTowerCollision(collision.relativeVelocity, impactForce, collision.contacts[0].thisCollider, collision.collider);
                }
                else // generic impact  test
                {
                    HandleGeneralCollision(impactForce, collision.contacts[0].thisCollider, collision.collider, 1, true);
                }
            }
        }

        /// <summary>
        /// When the relative speed is below this tower's own speed, the tower counts as struck and
        /// takes 1% of the impact (50 becomes 0.5); otherwise it takes the full force.
        /// </summary>
        private void HandleTowerCollision(Vector3 hitVel, float impactForce, Collider myCollider, Collider otherCollider)
        {

            

            if (hitVel.sqrMagnitude < rBody.velocity.sqrMagnitude)
            { // I was struck
                HandleGeneralCollision (impactForce, myCollider, otherCollider, 2, true, TowerRecieveDamageModifier);
            }
            else
            { // I struck
                HandleGeneralCollision (impactForce, myCollider, otherCollider, 2, true, TowerGiveDamageModifier);
            }
        }

        /// <summary>
        /// Finds the hit block through ComponentCacher; colliders that are not tower blocks cause
        /// nothing. When the block breaks, this tower's playback replays its last frame, and so
        /// does the other body's playback. A ball uses its own playback with its current position.
        /// </summary>
        private void HandleGeneralCollision(float impactForce, Collider myCollider, Collider otherCollider, float radius, bool accountForCollisionAngle, float damageModifier = 1, bool ballHit = false)
        {
			DestructibleTowerBlock blockHit;
            if (!ComponentCacher.GetDestructibleTowerBlock (ComponentCacher.UnityObj2ID (myCollider.gameObject), out blockHit)) { return; }
		
            int impactRadiusCeil = (int)(radius + 0.99f);
			GameObject looseBlock;
			if(handleCollisionOnBlock(blockHit, ballHit, impactForce * damageModifier, otherCollider, out looseBlock))
			{
				physPlayback.PlaybackLastFrame ();


				PhysicsPlaybackBall playback = otherCollider.GetComponent<PhysicsPlaybackBall> ();
				if (playback)
				{
					playback.PlaybackLastCollision (otherCollider.transform.position);
				}
				else if (otherCollider.attachedRigidbody) 
				{ 					
					PhysicsPlayback playback2 = otherCollider.attachedRigidbody.GetComponent<PhysicsPlayback> ();
					if (playback2) {
						playback2.PlaybackLastFrame ();
					}				
				}
			}



        }




		/// <summary>
		/// HandleForce returning true destroys the hit block. Otherwise, a force at or above
		/// forceBreakThreshold times adherence, or a ball with alwaysBreakTowers, loosens it. With
		/// testOnly set, no sound plays, HandleForce runs in test mode and nothing is removed.
		/// Returns whether the block breaks or loosens.
		/// </summary>
		public bool handleCollisionOnBlock(DestructibleTowerBlock blockHit, bool ballHit, float impactForce, Collider otherCollider, out GameObject looseBlock, bool testOnly=false)
		{
			
			looseBlock = null;
            bool destroyBlock = false;

            // we hit this tower
            if (blockHit.structure == this && !isPlatform)
            {
                // SFX
                if (!testOnly)
                {
                    Manager.Instance.physEffectMan.HandleAudioForCollision(blockHit.gameObject, blockMat[blockHit.listindex].materialObject.materialSound, PhysSfx.SfxType.COLLISION_GENERAL, ballHit, impactForce, blockMat[blockHit.listindex].materialObject);
                }

                
                if (blockMat[blockHit.listindex].HandleForce (impactForce, otherCollider.gameObject, ballHit, 0.0f, testOnly))
                {
                    destroyBlock = true;
                    if (!testOnly)
                    {
                        looseBlock = BreakAway (blockHit, otherCollider.gameObject, true);
                    }
                }
                else
                {
                    PlayerBall ball = null; 
                    bool foundBall = ballHit;
                    if (foundBall)
                    {
                        ball = otherCollider.GetComponent<PlayerBall>();
                    }


                    if (ForceThresholdMet(blockHit.listindex, false, false, impactForce, foundBall, ball) <= 0 || foundBall && ball.alwaysBreakTowers)
                    {
                        destroyBlock = true;
                        if (!testOnly)
                            looseBlock = BreakAway(blockHit, otherCollider.gameObject, false, Vector3.zero, ForceMode.Impulse);
                    }
                }
            }

			return destroyBlock;
		}



        /// <summary>
        /// Tests unpadded coordinates against the tower size, so padding cells count as outside.
        /// </summary>
        private bool outsideStruct(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= structuredimensions.x || y >= structuredimensions.y || z >= structuredimensions.z)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Result of CalculateImpactDamage: the largest contact force, its collision and the index
        /// of the contact that produced it.
        /// </summary>
        public struct ImpactPoint
        {
            public float force;
            public Collision collision;
            public int ContactIndex;
        }

        /// <summary>
        /// Sets the body's mass to the sum of all block masses. Above 100, the sleep threshold
        /// drops to 0.001, so the heavy body keeps simulating at far lower energy than the project
        /// default.
        /// </summary>
        private void CalculateMass()
        {
            float averageMass = 0;
            for (int i = 0; i < blockListCount; ++i)
            {
				averageMass += Block_GetMass( i);
            }
            rBody.mass = averageMass;
            if (averageMass > 100)
            {
                rBody.sleepThreshold = 0.001f;
            }
            else
            {
                rBody.sleepThreshold = Physics.sleepThreshold;
            }
        }

        /// <summary>
        /// Flags the change for the next tick and has this tower's PhysicsPlayback play back its
        /// last frame.
        /// </summary>
        private void StructureWasModified()
        {
            structureModified = true;
            GetComponent<PhysicsPlayback>().PlaybackLastFrame();
        }

        /// <summary>
        /// Picks the contact with the largest force: the speed along the contact normal, or the
        /// full relative speed, times the other body's mass, or times myMass when the other has no
        /// Rigidbody. Example: relative velocity (0, -4, 0), normal up, other mass 2 gives 8. If
        /// every contact gives 0, index 0 and force 0 are returned.
        /// </summary>
        public static void CalculateImpactDamage(Collision collision, float myMass, bool accountForAngle, ref ImpactPoint result)
        {
            float biggestForce = 0;
            int collisionCount = collision.contacts.Length;
            int workingIndex = 0;
            float otherMass = 1;
            if (collision.rigidbody)
            {
                otherMass = collision.rigidbody.mass;
            }
            else
            {
                otherMass = myMass;
            }

            for (int i = 0; i < collisionCount; ++i)
            {
                float collisionForce;
                if (accountForAngle)
                {
                    collisionForce = Mathf.Abs(Vector3.Dot(collision.contacts[i].normal, collision.relativeVelocity) * otherMass);
                }
                else
                {
                    collisionForce = Mathf.Abs(collision.relativeVelocity.magnitude * otherMass);
                }
                if (collisionForce > biggestForce)
                {
                    workingIndex = i;
                    biggestForce = collisionForce;
                }

            }
            result.force = biggestForce;
            result.collision = collision;
            result.ContactIndex = workingIndex;
        }

        /// <summary>
        /// Appends at towersHead, doubling the array first when it is full.
        /// </summary>
        private void AddTowerToTowerList()
        {
            if (towersHead >= towersInLevel.Length)
            {
                DoubleTowerListSize();
            }
            towerListIndex = towersHead;
            towersInLevel[towersHead] = this;
            ++towersHead;
        }

        /// <summary>
        /// Swap-removal: the last tower moves into the freed slot and takes its index. With 3
        /// towers, removing slot 1 moves slot 2 there.
        /// </summary>
        private void RemoveTowerFromTowerList()
        {
            if (towerListIndex == -1)
            {
                return;
            }
            towersInLevel[towerListIndex] = towersInLevel[towersHead - 1];
            towersInLevel[towerListIndex].towerListIndex = towerListIndex;
            --towersHead;
            towerListIndex = -1;
        }

        /// <summary>
        /// Copies into an array twice as long, so 100 slots become 200.
        /// </summary>
        private void DoubleTowerListSize()
        {
            DestructibleTower[] biggerTowerList = new DestructibleTower[towersInLevel.Length * 2];
            for (int i = 0; i < towersInLevel.Length; ++i)
            {
                biggerTowerList[i] = towersInLevel[i];
            }
            towersInLevel = biggerTowerList;
        }
   
    }
}
