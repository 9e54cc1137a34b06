using UnityEngine;



/// <summary>
/// Pairs a tier number with the look used for blocks of that tier.
/// </summary>
[System.Serializable]
public class BlockMatTierSettings
{
    [ReadOnly]
    [Tooltip("Lower tier materials are used in the earlier levels")]
    public int tier;
    public BlockLook materialLook;
}


/***
 * This script is the control component for a game object and determines how it responds to collisions and other such events 
 */	
[DLCGroupByType]
public class BlockMaterialType : MonoBehaviour
{

	/**
	 * This is the id used to reference the material
	 */
	public BlockMaterial.BlockMaterialId matId;

    public enum SpecialGenerationType
    {
        ANY,
        ONLY_RANDOM,
        NONE
    }

    public SpecialGenerationType SpecialBlockRules = SpecialGenerationType.ANY;

    [Tooltip("if this is enabled, all blocks of this material will have the tier that is set in the chapter's theme")]
    public bool autoTier;
    public BlockMatTierSettings[] tierSettings;

    /**
    * This defines how much mass does a block made from this material has
    */
    [Tooltip("This determines it's mass")]
    public float density = 1.0f;

	/*
	 * This defines how strong this block is resistant to being broken. 
	 */
	[Tooltip("this represents how strong it is able to withstand impact force")]
	public float adherence = 1.0f;

    /// <summary>
    /// Multiplier, so 1 leaves stress unchanged and 2 doubles the stress this material produces.
    /// </summary>
    [Tooltip("This modifies how much internal stress the material produces. This is a multiplier so a high value produces more stress")]
    public float stressModifier = 1.0f;

    /// <summary>
    /// Multiplier, so 2 lets the material support twice the stress and 0.5 half.
    /// </summary>
    [Tooltip("This modifies how much internal stress the material can withstand. This is a multiplier so a high value means the material can support more stress")]
    public float stabiltyModifier = 1.0f;

    public Color GeneralColor;

    [UniqueIDRefFilter(typeof(PhysSfx))]
    public UniqueIDRef materialSound;

    /// <summary>
    /// Score given when a block of this material is destroyed, versus only loosened.
    /// </summary>
    public int scoreValueDestroyed = 2;
    public int scoreValueLoosened = 1;

    public int VoxelColorColoumn = 0;

    /// <summary>
    /// When false, destruction of this material plays no particles.
    /// </summary>
    public bool playDestructionParticles = true;

    public bool useTierModifiers = true;
}
