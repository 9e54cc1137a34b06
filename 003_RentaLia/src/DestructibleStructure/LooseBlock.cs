using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// A free block with its own Rigidbody (and PhysicsPlayback): a tower block's pooled stand-in
    /// once loosened, or a loose block restored from a save.
    /// </summary>
    public class LooseBlock : Block
    {
        [HideInInspector] public Rigidbody rBody;

        /// <summary>
        /// Call after the material is set: the body's mass follows it.
        /// </summary>
        public void Init()
        {
            rBody = GetComponent<Rigidbody>();
            if (!blockMat)
            {
                blockMat = GetComponent<BlockMaterial>();
            }
            rBody.mass = blockMat.GetMass();
            rBody.WakeUp();
        }
    }
}
