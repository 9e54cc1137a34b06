/*
 * Moves a drilling ball through blocks and objects it touches as a trigger until something stops
 * it. FixedUpdate keeps the last position and finds the particle tail. Trigger enter and stay
 * contacts go through the same handler, which breaks blocks, scores eviction targets, or stops the
 * drill. Kill ends drilling a single time. It makes the collider solid, turns on gravity, zeroes
 * its motion, stops the tail and puts the ball back at the last recorded position.
 */
using UnityEngine;
using DestructibleStructure;

public class DrillerBall : PlayerBall {
	const float timeUntilDeath = 2f;
	float timeNotMoving;
	Vector3 lastPos;
	bool hasBeenStopped = false;
	ParticleSystem drillTail;
	protected override void FixedUpdate ()	{
		base.FixedUpdate ();
		// Before firing, none of the movement tracking or tail lookup runs.
		if (!ballFired) {
			return;
		}


		// timeNotMoving counts fixed steps, not seconds, in which the ball moved under 0.01 units.
		if (Vector3.Distance(transform.position,lastPos) < 0.01f) {
			timeNotMoving++;
		} else {
			timeNotMoving = 0.0f;
		}

		lastPos = transform.position;

		// The tail is found by child name on every fixed step. If no child is named Drill_wave,
		// drillTail keeps its previous value.
		ParticleSystem[] ps = gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i=0; i<ps.Length; i++) {
			if (ps[i].gameObject.name == "Drill_wave") {
				drillTail = ps[i];
			}
		}
	}

	void OnTriggerStay(Collider c) {
		// After Kill, the collider is no longer a trigger, so this guard also covers any contact
		// still reported in the same step.
		if (!hasBeenStopped) {
			Block bc = c.GetComponent<Block> ();
			GameLevelEvictionTarget glet = null;
			if (c.transform.parent) {
				glet = c.transform.parent.GetComponent<GameLevelEvictionTarget>();
			}
			// An eviction target is found on the collider's parent. It takes priority over the
			// collider being a block.
			if (glet) {
				if (glet.canBallDestroy) {
					glet.registerScoreForDestruction ();
				} else {
					Kill ();
				}
			} else if (bc != null) {
				// Steel stops the drill only when it is not a special block, while Invincible
				// stops it either way. Any other block material is destroyed.
				if ((!bc.blockMat.isSpelcialBlock() && bc.blockMat.materialObject.matId == BlockMaterial.BlockMaterialId.Steel)
				    || bc.blockMat.materialObject.matId == BlockMaterial.BlockMaterialId.Invincible) {
					Kill ();
				} else if (bc) {
					bc.DestroyBlock (gameObject, true);
				}

				// Loose blocks also receive a large force from the ball after the material check,
				// whether or not the drill was stopped.
				if (bc.GetType () == typeof(LooseBlock) && bc.blockMat) {
					bc.blockMat.HandleForce (10000, gameObject, true);
				}
			} else {
				// Anything that is neither an eviction target nor a block is broken through
				// DestructibleObject if it has one, otherwise the whole GameObject is destroyed.
				if (c.gameObject.GetComponent<DestructibleObject> ()) {
					c.gameObject.GetComponent<DestructibleObject> ().DestroyFromBall (this, 1000);
				} else {
					Destroy (c.gameObject);
				}
			}
		}
	}

	void OnTriggerEnter(Collider c) {
		// Handling first contact here as well means a block is affected on the step it is entered,
		// not only on later stay steps.
		OnTriggerStay (c);
	}

	public void Kill() {
		if (!hasBeenStopped) {
			hasBeenStopped = true;
			GetComponent<Collider> ().isTrigger = false;
			GetComponent<Rigidbody> ().useGravity = true;
			GetComponent<Rigidbody> ().velocity *= 0f;
			GetComponent<Rigidbody> ().angularVelocity *= 0f;
			drillTail.Stop ();
			// Moving back to lastPos undoes the position from this step, which had already reached
			// into the stopping block.
			transform.position = lastPos;
		}
	}
}
