/*
 * Maps the throwable's POWER upgrade tick count linearly onto explosion force, loose-block force
 * multiplier and radius, each between an inspector-set minimum and maximum. Each getter looks up
 * the PlayerThrowable on the same object, so that component must be present.
 */
using UnityEngine;

public class BallExplosionStat : MonoBehaviour
{
	public float explosionForceMin = 40;
	public float explosionForceMax = 120;
	public float looseBlockForceMultMin = 1;
	public float looseBlockForceMultMax = 2.5f;
	public float explosionRadiusMin = 3;
	public float explosionRadiusMax = 6;

	public float GetExplosionForce(bool usePowerups)
	{
		PlayerThrowable throwable = GetComponent<PlayerThrowable>();
		int ticks = throwable.GetUpgardeTicks(usePowerups, PlayerThrowable.StatType.POWER);
		// Ticks over upgradeMax gives the fraction of the range; e.g. 5 of 10 ticks gives 40 + 80
		// * 0.5 = 80. The float cast avoids integer division.
		return explosionForceMin + (explosionForceMax - explosionForceMin) * (ticks / (float)throwable.upgradesData.upgradeMax);
	}

	public float GetLooseBlockForceMult(bool usePowerups)
	{
		PlayerThrowable throwable = GetComponent<PlayerThrowable>();
		int ticks = throwable.GetUpgardeTicks(usePowerups, PlayerThrowable.StatType.POWER);
		return looseBlockForceMultMin + (looseBlockForceMultMax - looseBlockForceMultMin) * (ticks / (float)throwable.upgradesData.upgradeMax);
	}

	public float GetExplosionRadius(bool usePowerups)
	{
		PlayerThrowable throwable = GetComponent<PlayerThrowable>();
		int ticks = throwable.GetUpgardeTicks(usePowerups, PlayerThrowable.StatType.POWER);
		return explosionRadiusMin + (explosionRadiusMax - explosionRadiusMin) * (ticks / (float)throwable.upgradesData.upgradeMax);
	}
}
