/*
 * Ball that configures its Explodable from the thrower's explosion stats at Init and keeps it
 * disabled until the ball is fired.
 */
using UnityEngine;

public class ExplosiveBall : PlayerBall
{
	private Explodable explodeScript;

	public override void Init(PlayerThrowable throwable, bool isUsingPowerups)
	{
		base.Init(throwable, isUsingPowerups);
		
		explodeScript = GetComponent<Explodable>();
		explodeScript.explosionPower = Power;
		BallExplosionStat stats = throwable.GetComponent<BallExplosionStat>();
		explodeScript.radius = stats.GetExplosionRadius(isUsingPowerups);
		explodeScript.LooseBlockForceMult = stats.GetLooseBlockForceMult(isUsingPowerups);
		// Overwrites the Power value set above, so the explosion force comes from the stat curve.
		explodeScript.explosionPower = stats.GetExplosionForce(isUsingPowerups);
		explodeScript.enabled = false;
	}

	override protected void FixedUpdate()
	{
		base.FixedUpdate();
		if (!explodeScript.enabled && ballFired)
		{			
			explodeScript.enabled = true;
		}
	}
}
