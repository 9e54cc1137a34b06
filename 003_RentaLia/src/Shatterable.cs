/*
 * A block material script that breaks on any force above triggerThreshold, spawning a pooled
 * shatter effect scaled to the block.
 */
using UnityEngine;


public class Shatterable : BlockMaterialScript 
{
	public GameObject ParticleEffectShatter = null;

	public float triggerThreshold = .5f;

	/***
	 * Method to determine if the impact is strong enough to shatter this block.
	 */
	public override bool HandleForce (float forceBeingApplied, float effectDelay, bool testOnly)
	{
		if (forceBeingApplied > triggerThreshold)
		{
		    GameObject particleInstance;
		    // The effect is skipped on test calls, with no prefab, or when the block does not
		    // register destruction, yet the block still reports breaking.
		    if (ParticleEffectShatter && block.registerBlockDestroy && !testOnly && ParticlePooler.Instance.Spawn(ParticleEffectShatter, transform.position, Quaternion.identity, out particleInstance))
            {
                particleInstance.transform.localScale = this.gameObject.transform.localScale;
            }
			return true;
		}

        return false;
	}

}
