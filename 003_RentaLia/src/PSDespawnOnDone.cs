using UnityEngine;

/// <summary>
/// Once none of the object's particle systems is alive any more, hands it back to the ParticlePooler
/// (deactivates it) or, for an effect made outside the pool, destroys it.
/// </summary>
public class PSDespawnOnDone : MonoBehaviour
{
	public bool UsingParticlePooler = true;

	void Update()
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			if (ps.IsAlive(false))
			{
				return;
			}
		}

		if (UsingParticlePooler)
		{
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
