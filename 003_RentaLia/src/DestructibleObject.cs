/*
 * Decides whether a hit should destroy this object and reports it through the onForceRecieve
 * event; nothing here removes the object itself. Collisions pass through DestroyFromBall, while
 * explosions and falls come in through public calls. The inspector flags filter each source: ball
 * hits can be ignored, or only ball hits and ball explosions counted. An accepted hit raises the
 * event with its DestructionSource, and explosion details only for explosions.
 */
using UnityEngine;

public class DestructibleObject : MonoBehaviour
{
	public enum DestructionSource { FALL, BALL, EXPLOSION, COLLISION, CLEANUP };
	public delegate void ReceivedDestructiveForce(DestructionSource source, ExplosionSpawner.ExplosionParameters explosionParams);
	public event ReceivedDestructiveForce onForceRecieve; 

	public float impactThreshold;
	public bool alwaysDestroyFromCharacterHit;
	public bool destroyFromExplosions;
	public bool ignorePlayerball;
	public bool destroyFromOnlyPlayerProjectile;
	public bool destroyFromFalling;

	void OnCollisionEnter(Collision collision)
	{
		PlayerBall ball = collision.gameObject.GetComponent<PlayerBall>();
		// Collisions with objects lacking a PlayerBall arrive with a null ball and count as plain
		// COLLISION hits.
		DestroyFromBall(ball, collision.impulse.magnitude);
	}

	public void ReceiveExplosion(ExplosionSpawner.ExplosionParameters explosionParams)
	{
		if (ignorePlayerball && explosionParams.onBall)
			return;
		if (destroyFromExplosions) 
		{
			// Reduces to: with destroyFromOnlyPlayerProjectile set, only explosions with onBall
			// true count.
			if (!destroyFromOnlyPlayerProjectile || destroyFromOnlyPlayerProjectile == explosionParams.onBall)
			{
				SendDestroyMessage (DestructionSource.EXPLOSION, explosionParams);
			}
		}
	}

	public void DestroyFromFall()
	{
		if (destroyFromFalling) {
			SendDestroyMessage (DestructionSource.FALL, null);
		}
	}

	public void DestroyFromBall(PlayerBall ball, float impactForce)
	{
		// With ignorePlayerball, ball hits are dropped entirely, even above impactThreshold; with
		// destroyFromOnlyPlayerProjectile, hits from other objects are.
		if (ignorePlayerball && ball!=null)
			return;
		if (destroyFromOnlyPlayerProjectile && ball==null)
			return;
		// This flag skips the force check, so even a light ball touch destroys.
		if (ball != null && alwaysDestroyFromCharacterHit) {
			SendDestroyMessage(DestructionSource.BALL, null);
		}
		else if (impactForce > impactThreshold)
		{
			if (ball != null)
				SendDestroyMessage(DestructionSource.BALL, null);
			else
				SendDestroyMessage(DestructionSource.COLLISION, null);
		}
	}

	void SendDestroyMessage(DestructionSource source, ExplosionSpawner.ExplosionParameters explosionParams)
	{
		// With no subscribers, accepted hits are silently dropped.
		if (onForceRecieve != null)
			onForceRecieve.Invoke(source, explosionParams);
	}
}
