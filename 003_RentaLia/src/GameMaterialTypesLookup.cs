/*
 * Scene-wide lookup that maps block material IDs to entries in the Materials list and owns one
 * runtime copy of the release single-mesh material, with the block texture bound to _MainTex.
 * Callers reach it through the lazily found Instance. GetSingleMeshMat builds the copy on demand
 * through Init if Start has not yet run, so the material is available whichever of the two runs
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class GameMaterialTypesLookup : MonoBehaviour
{
    public DestructibleStructure.LooseBlock looseBlockPrefab;
    public DestructibleStructure.DestructibleTower towerPrefab;
    public DestructibleStructure.DestructibleTowerBlock blockPrefab;
    public CrewCapsuleMat crewCapsuleMat;
    public GoldBlockMat GoldBlockMat;
    public GameLevelEvictionTarget evictionPrefab;
    public Material SingleMeshMat;
    public Material SingleMeshMatForRelease;
    public BlockTierConfig globalTierConfig;
    private Material singleMeshMatInstance;

    public Texture2D blockTexture;
    public Texture2D OtherTexture;

    #region singleton
    private static GameMaterialTypesLookup instance = null;
    /// <summary>
    /// Accessor for singleton instance.
    /// </summary>
    public static GameMaterialTypesLookup Instance
    {
        get
        {
            // Unity's overloaded bool test treats a destroyed component as missing, so a stale
            // reference triggers a fresh scene search; the result is null when no such component
            // exists.
            if ( !instance )
            {
                instance = FindObjectOfType( typeof( GameMaterialTypesLookup ) ) as GameMaterialTypesLookup;
            }
            return instance;
        }
    }
    #endregion

    public static bool stressVisualize = false;
    public List<BlockMaterialType> Materials  = new List<BlockMaterialType>(); 

    public int BlockMaterialID2MaterialIndex(BlockMaterial.BlockMaterialId materialType)
    {
        // Linear search that returns the first matching position; an ID with no entry yields -1.
        for(int i=0; i<Materials.Count; i++)
        {
            if (Materials[i].matId == materialType)
            {
                return i;
            }
        }
        return -1;
    }

    public BlockMaterialType BlockMaterialID2Material(BlockMaterial.BlockMaterialId materialType)
    {        
        // An ID with no entry gives index -1, and the List indexer then throws
        // ArgumentOutOfRangeException.
        return Materials[BlockMaterialID2MaterialIndex(materialType)];
    }

    private void Start()
    {
        singleMeshMatInstance = new Material(SingleMeshMatForRelease);
        blockTexture.wrapMode = TextureWrapMode.Clamp;
        singleMeshMatInstance.SetTexture("_MainTex", blockTexture);
    }

    public void Init()
    {
        // The body runs only while no copy exists, so once Start has built the copy, Init neither
        // rebuilds the material nor calls GatherUVs on the tier looks.
        if (!singleMeshMatInstance)
        {
            singleMeshMatInstance = new Material(SingleMeshMatForRelease);
            blockTexture.wrapMode = TextureWrapMode.Clamp;
            singleMeshMatInstance.SetTexture("_MainTex", blockTexture);
            for (int i = 0; i < Materials.Count; i++)
            {
                for (int j = 0; j < Materials[i].tierSettings.Length; j++)
                {
                    Materials[i].tierSettings[j].materialLook.GatherUVs();
                }
            }
        }
    }

    public Material GetSingleMeshMat()
    {
        if (!singleMeshMatInstance)
        {
            Init();
        }
        return singleMeshMatInstance;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
