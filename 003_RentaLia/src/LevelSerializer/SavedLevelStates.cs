/*
 * Captures the current level (towers with their grid blocks, scorable loose blocks, goal progress
 * and the remaining crew) as a binary-serialized, Base64-encoded string kept under a save id, and
 * later rebuilds that level from the string. SaveLevel finds or creates a SerializedLevelData in
 * savedStates. That entry asks LevelStateSerializationData to walk the scene and fill nested
 * serializable structs that mirror Unity positions, rotations and materials as plain fields.
 * LoadLevel first refills the static definedMaterials lookup from DataManager, then decodes the
 * string and instantiates prefabs from each struct. Block materials can only be applied after that
 * lookup is filled, so saves must be loaded through LoadLevel.
 */
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

namespace LevelSerializer {
    public class SavedLevelStates : MonoBehaviour {
        /// <summary>
        /// Returned by LoadLevel with the parts of a save that are not rebuilt as scene objects,
        /// the remaining crew and the goal progress, for the caller to apply after the geometry has
        /// been spawned.
        /// </summary>
        public class AdditionalSaveData {
            public List<UniqueIDRef> ballsLeft;
            public GoalProgress currentGoalProgress;
            public AdditionalSaveData(List<UniqueIDRef> ballsLeft, GoalProgress currentGoalProgress) {
                this.ballsLeft = ballsLeft;
                this.currentGoalProgress = currentGoalProgress;
            }
        }
        /// <summary>
        /// Id that OnInventoryPreSave saves under; a null or whitespace-only value turns that
        /// automatic save off.
        /// </summary>
        [System.NonSerialized]
        public string loadedSaveId;
        
        /// <summary>
        /// Static counter appended to the name of each tower built from a save. Nothing here resets
        /// it, so two loads of three towers each name them Tower0 to Tower5.
        /// </summary>
        private static int nextTowerId;

        #region Save Layout
        [System.Serializable]
        public class SerializedLevelData {
            [InventorySaveable]
            public string serialzedData;
            [InventorySaveable]
            public string saveID;
            public SerializedLevelData(string saveID) {
                this.saveID = saveID;
            }
            /// <summary>
            /// Takes a fresh snapshot of the scene and replaces any earlier data in this entry. The
            /// formatter's bytes are Base64-encoded so the whole save is held in one string field.
            /// </summary>
            public void RecordFromCurrentLevel() {
                byte[] bytes = null;
                using (MemoryStream ms = new MemoryStream()) {
                    BinaryFormatter formatter = new BinaryFormatter();
                    LevelStateSerializationData state = new LevelStateSerializationData();
                    state.RecordFromCurrentLevel();
                    formatter.Serialize(ms, state);
                    bytes = ms.ToArray();
                }
                serialzedData = System.Convert.ToBase64String(bytes);
            }
            /// <summary>
            /// Reverses RecordFromCurrentLevel and instantiates the saved objects into the current
            /// scene, alongside whatever is already there. Needs definedMaterials filled first,
            /// which LoadLevel does.
            /// </summary>
            public AdditionalSaveData GenerateLevel() {
                byte[] bytes = System.Convert.FromBase64String(serialzedData);
                LevelStateSerializationData state = null;
                using (MemoryStream ms = new MemoryStream(bytes)) {
                    BinaryFormatter formatter = new BinaryFormatter();
                    state = formatter.Deserialize(ms) as LevelStateSerializationData;
                }
                state.GenerateLevel();
                return new AdditionalSaveData(state.ballsLeft, state.currentGoalProgress);
            }
        }
        [System.Serializable]
        public class LevelStateSerializationData {
            public List<UniqueIDRef> ballsLeft;
            public GoalProgress currentGoalProgress;
            /// <summary>
            /// These fields are private, but BinaryFormatter serializes fields regardless of
            /// access, so they are still written and restored.
            /// </summary>
            List<LooseBlockSerializationFields> looseBlocks;
            TowerSerializationFields[] generatedTowers;
            
            public void RecordFromCurrentLevel() {
                currentGoalProgress = Manager.Instance.gameMode.GetGameGoalProgress();

                List<TowerSerializationFields> towers = new List<TowerSerializationFields>();    
                // Reusing one struct is sound because Add stores a copy of the value, and
                // RecordFromTower allocates a new blocks array on each call, so the stored copies
                // never share an array.
                TowerSerializationFields towerFields = new TowerSerializationFields();    

                DestructibleStructure.DestructibleTower[] foundTowers = FindObjectsOfType<DestructibleStructure.DestructibleTower>();
                DestructibleStructure.LooseBlock[] foundLooseBlocks = FindObjectsOfType<DestructibleStructure.LooseBlock>();
                for(int i = 0; i < foundTowers.Length; i++) {
                    towerFields.RecordFromTower(foundTowers[i]);
                    towers.Add(towerFields);
                }
                generatedTowers = towers.ToArray();

                looseBlocks = new List<LooseBlockSerializationFields>();
                LooseBlockSerializationFields looseBlockFields = new LooseBlockSerializationFields();
                for(int i = 0; i < foundLooseBlocks.Length; i++) {
                    // Only loose blocks flagged canBeScored are recorded, so any other loose block
                    // is absent after a reload.
                    if(foundLooseBlocks[i].canBeScored) {
                        looseBlockFields.RecordFromBlock(foundLooseBlocks[i]);
                        looseBlocks.Add(looseBlockFields);
                    }
                }

                List<PlayerThrowable> ballsLeftObjs = Manager.Instance.hud.crewSelect.GetRemainingCrew();
                ballsLeft = new List<UniqueIDRef>();
                foreach(PlayerThrowable playerThrowable in ballsLeftObjs) {
                    // Each remaining crew member is kept by its UniqueID component, stored in the
                    // list as a UniqueIDRef.
                    ballsLeft.Add(playerThrowable.GetComponent<UniqueID>());
                }
            }
            /// <summary>
            /// Towers are spawned before loose blocks. Each block material is resolved through
            /// definedMaterials while spawning.
            /// </summary>
            public void GenerateLevel() {
                foreach(TowerSerializationFields tower in generatedTowers) {
                    tower.GenerateTower();
                }
                foreach(LooseBlockSerializationFields block in looseBlocks) {
                    block.GenerateBlock();
                }
            }
        }
        [System.Serializable]
        private struct TowerSerializationFields {
            public void RecordFromTower(DestructibleStructure.DestructibleTower towerObj) {
                this.structureSize.RecordFromVector(towerObj.structuredimensions);
                this.stressModifier = towerObj.towerStressModifier;
                this.stabilityModifier = towerObj.towerStabilityModifier;
                this.isKinematic = towerObj.rBody.isKinematic;

                this.transform.RecordFromTransfrom(towerObj.transform);
                
                // The array is sized by objectsInStruct, so blockList must hold at least that many
                // entries; only the first objectsInStruct blocks are saved.
                this.blocks = new TowerBlockSerializationFields[towerObj.objectsInStruct];
                for(int i = 0; i < this.blocks.Length; i++) {
                    this.blocks[i].RecordFromBlock(towerObj.blockList[i]);
                }
            }
            public void GenerateTower() {
                DestructibleStructure.DestructibleTower tower = GameObject.Instantiate<DestructibleStructure.DestructibleTower>(GameMaterialTypesLookup.Instance.towerPrefab);
                // The last argument is the negation of the recorded kinematic flag, so a tower
                // saved as kinematic gets false here.
                tower.SetConfig(structureSize.ToVector(), stressModifier, stabilityModifier, !isKinematic);
                transform.SetTransfromProperties(tower.transform);
                tower.name = "Tower" + nextTowerId;
                nextTowerId++;
                foreach(TowerBlockSerializationFields block in blocks) {
                    block.GenerateBlock(tower);
                }
            }
            bool isKinematic;
            float stressModifier;
            float stabilityModifier;
            Vector3Serialization structureSize;
            TransformSerializationFields transform;
            TowerBlockSerializationFields[] blocks;
        }
        [System.Serializable]
        private struct TowerBlockSerializationFields {
            public void RecordFromBlock(DestructibleStructure.DestructibleTowerBlock block) {
                this.gridPos = block.gridPos;
                this.blockMat.RecordFromMat(block.blockMat);
            }
            public void GenerateBlock(DestructibleStructure.DestructibleTower tower) {
                // Blocks are created as children of the new tower's transform and placed by grid
                // coordinates through Init, not by a saved transform.
                DestructibleStructure.DestructibleTowerBlock block = GameObject.Instantiate<DestructibleStructure.DestructibleTowerBlock>(GameMaterialTypesLookup.Instance.blockPrefab, tower.transform);
                blockMat.SetMaterialProperties(block.GetComponent<BlockMaterial>());
                block.Init(tower, null, gridPos.x, gridPos.y, gridPos.z, true);
            }
            BlockMatSerializationFields blockMat;
            DestructibleStructure.DestructibleTowerBlock.GridPos gridPos;
        }
  
        [System.Serializable]
        public struct LooseBlockSerializationFields {
            public void RecordFromBlock(DestructibleStructure.LooseBlock block) {
                transfrom.RecordFromTransfrom(block.transform);
                blockMat.RecordFromMat(block.blockMat);
            }
            public void GenerateBlock() {
                DestructibleStructure.LooseBlock block = GameObject.Instantiate<DestructibleStructure.LooseBlock>(GameMaterialTypesLookup.Instance.looseBlockPrefab);
                transfrom.SetTransfromProperties(block.transform);
                blockMat.SetMaterialProperties(block.GetComponent<BlockMaterial>());
                block.Init();
                // Loose blocks start kinematic and are queued in the manager's
                // makeNonKinematicAfterLoad list; making them non-kinematic is left to that list's
                // owner.
                block.rBody.isKinematic = true;
                Manager.Instance.makeNonKinematicAfterLoad.Add(block.rBody);
            }
            BlockMatSerializationFields blockMat;
            TransformSerializationFields transfrom;
        }

        [System.Serializable]
        private struct TransformSerializationFields {
            /// <summary>
            /// Stores world-space position and rotation only. Scale is not kept, so a restored
            /// object takes the prefab's scale.
            /// </summary>
            public void RecordFromTransfrom(Transform t) {
                this.pos.RecordFromVector(t.position);
                this.rot.RecordFromQuat(t.rotation);
            }
            public void SetTransfromProperties(Transform t) {
                t.position = this.pos.ToVector();
                t.rotation = this.rot.ToQuat();
            }
            Vector3Serialization pos;
            QuaternionSerialization rot;
        }
        [System.Serializable]
        private struct BlockMatSerializationFields {
            public void RecordFromMat(BlockMaterial mat) {
                this.typeId = mat.materialObject.matId;
                this.joinId = mat.joinId;
                this.tier = mat.matTier;
            }
            public void SetMaterialProperties(BlockMaterial m) {
                // Indexes definedMaterials by the saved id; an id missing from the lookup makes
                // the Dictionary indexer throw KeyNotFoundException.
                m.SetMat(definedMaterials[this.typeId], this.joinId, this.tier, false);
            }
            BlockMaterial.BlockMaterialId typeId;
            sbyte varientId;
            int joinId;
            int tier;
        }
        /// <summary>
        /// Filled by LoadLevel from every BlockMaterialType that DataManager reports, keyed by
        /// matId, and read by SetMaterialProperties.
        /// </summary>
        private static Dictionary<BlockMaterial.BlockMaterialId, BlockMaterialType> definedMaterials = new Dictionary<BlockMaterial.BlockMaterialId, BlockMaterialType>();

        [System.Serializable]
        private struct Vector3Serialization {
            public float x;
            public float y;
            public float z;
            public Vector3 ToVector() {
                return new Vector3(x, y, z);
            }
            public void RecordFromVector(Vector3 v) {
                x = v.x;
                y = v.y;
                z = v.z;
            }
        }

        [System.Serializable]
        private struct QuaternionSerialization {
            float x;
            float y;
            float z;
            float w;
            public Quaternion ToQuat() {
                return new Quaternion(x, y, z, w);
            }
            public void RecordFromQuat(Quaternion v) {
                x = v.x;
                y = v.y;
                z = v.z;
                w = v.w;
            }
        }
        #endregion
        
        
        #region Actual File Saving
        /// <summary>
        /// Lazily finds a scene instance when none is cached. Unity's object truthiness also treats
        /// a destroyed instance as missing, so it is looked up again.
        /// </summary>
        public static SavedLevelStates Instance {
            get {
                if(!instance) {
                    instance = FindObjectOfType<SavedLevelStates>();
                }
                return instance;
            }
        }
        private static SavedLevelStates instance;
        /// <summary>
        /// The first instance to wake becomes the cached one; later ones leave the cache untouched.
        /// </summary>
        void Awake(){
            if(instance == null){
                instance = this;
            }
        }

        [InventorySaveable]
        [HideInInspector]
        public List<SerializedLevelData> savedStates = new List<SerializedLevelData>();
        
        public bool HasSaveForLevelID(string saveID) {
            return SaveForLevel(saveID) != null;
        }
        /// <summary>
        /// Linear search returning the first entry with a matching id, or null. SaveLevel reuses
        /// existing entries, so it never adds a second entry for the same id.
        /// </summary>
        SerializedLevelData SaveForLevel(string saveID) {
            foreach(SerializedLevelData state in savedStates) {
                if(state.saveID == saveID) {
                    return state;
                }
            }
            return null;
        }

        public void OnInventoryPreSave() {
            // A whitespace-only id such as "  " is skipped here as well as in SaveLevel.
            if(loadedSaveId != null && loadedSaveId.Trim() != string.Empty) {
                SaveLevel(loadedSaveId);
            }
        }

        public AdditionalSaveData LoadLevel(string saveID) {
            // The lookup is rebuilt on every load. Dictionary.Add throws if two material types
            // report the same matId.
            List<BlockMaterialType> loadedAllMaterialTypes = DataManager.Instance.LoadObjectsSYNC<BlockMaterialType>(DataManager.Instance.GetIDsByType<BlockMaterialType>());
            definedMaterials.Clear();
            foreach(BlockMaterialType block in loadedAllMaterialTypes) {
                definedMaterials.Add(block.matId, block);
            }
            SerializedLevelData state = SaveForLevel(saveID);
            // With no matching save this returns null, but definedMaterials has already been
            // refreshed.
            if(state == null) {
                return null;
            }
            
            return state.GenerateLevel();
        }
        public bool SaveLevel(string saveID) {
            // Recording reads live scene and manager state, so it is refused until both the
            // manager and its current level data exist.
            if(!Manager.Instance || !Manager.Instance.levelData) {
                Debug.LogError("Level serialized failed because manager or the current level data was not set");
                return false;
            }
            if(saveID.Trim() == string.Empty) {
                return false;
            }

            // Updates the existing entry for this id, or appends a new one the first time the id
            // is saved.
            SerializedLevelData state = SaveForLevel(saveID);
            if(state == null) {
                state = new SerializedLevelData(saveID);
                savedStates.Add(state);
            }

            state.RecordFromCurrentLevel();
            return true;
        }

        public void ClearLevelSaveData(string saveID) {
            SerializedLevelData foundState = SaveForLevel(saveID);
            if(foundState != null) {
                // Does nothing when the id has no save; otherwise removes that entry from
                // savedStates.
                savedStates.Remove(foundState);
            }
        }
        public void ClearAllLevelSaveData() {
            // Drops every stored save. loadedSaveId is untouched, so the next pre-save can create
            // a new entry under it.
            savedStates.Clear();
        }
        #endregion
    }
}
