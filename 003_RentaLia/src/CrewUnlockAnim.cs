/*
 * Plays the crew-unlock sequence. Init builds the throwable's character model under
 * crewUnlockSpawn and starts its "Unlock" animation. It plays the unlock sound, spawns a burst
 * effect chosen by lucky find or guest ball, and starts this object's animator at a per-type
 * speed. MidAnim later resets that speed to 1, and Done destroys the model and runs the callback.
 * IsAnimActive is true from Init until Done clears the model.
 */
using UnityEngine;
using UnityEngine.Events;

public class CrewUnlockAnim : MonoBehaviour
{
	public Transform crewUnlockSpawn;
	GameObject characterObj;

	public float[] characterSpeed;

	public float zParticleOffset = 1f;

	UnityAction onDone;

	public void Init(PlayerThrowable throwable, UnityAction done, bool wasLuckyFind)
	{
		onDone = done;

		crewUnlockSpawn.localScale = Vector3.one;
		characterObj = throwable.GetCharacterModel().GetModel(default(Vector3), crewUnlockSpawn);
		characterObj.transform.localPosition = Vector3.zero;
		characterObj.transform.rotation = crewUnlockSpawn.rotation;
		characterObj.transform.localScale = Vector3.one;
		characterObj.SetAllLayers(LayerMask.NameToLayer("CrewUnlock"));

		Animator characterAnim = characterObj.GetComponent<Animator>();
		characterAnim.applyRootMotion = true;
		characterAnim.SetTrigger("Unlock");

		var SoundVarGroup = throwable.playerballPrefab.GetComponent<SoundVariantGroup>();
		AudioClip crewUnlockSound = SoundVarGroup.GetSound();
		AudioManager.Instance.PlaySound(crewUnlockSound);

		GameObject spawnParticlePrefab = null;
		// Lucky find is checked first, so a lucky guest ball still gets the lucky vortex effect.
		if(wasLuckyFind)
		{
			spawnParticlePrefab = GameMaterialTypesLookup.Instance.crewCapsuleMat.LuckyVortexEffectPrefab;
		}
		else if(throwable.isGuestBall)
		{
			spawnParticlePrefab = GameMaterialTypesLookup.Instance.crewCapsuleMat.destroyGuestEffectPrefab;
		}
		else
		{
			spawnParticlePrefab = GameMaterialTypesLookup.Instance.crewCapsuleMat.destroyEffectPrefab;
		}
		Vector3 partPos = Manager.FindChildWithName(characterObj.transform, "CollisionPoint").position;
		// Only z is shifted, by zParticleOffset (default 1), from the model's "CollisionPoint"
		// child.
		partPos.z += zParticleOffset;
		GameObject spawnParticleObj = Object.Instantiate(spawnParticlePrefab, partPos, Quaternion.identity, crewUnlockSpawn) as GameObject;
		spawnParticleObj.SetAllLayers(LayerMask.NameToLayer("CrewUnlock"));

		Animator anim = GetComponent<Animator>();
		// characterSpeed is indexed by the type's enum value, so it needs an entry for each value
		// used; a type whose value is 2 reads characterSpeed[2].
		anim.speed = characterSpeed[(int)throwable.type];
		anim.SetTrigger("Trigger");
	}

	public bool IsAnimActive()
	{
		return characterObj != null;
	}

	public void MidAnim()
	{
		// Returns playback to normal speed after the per-type speed set in Init.
		GetComponent<Animator>().speed = 1f;
	}

	public void Done()
	{
		Destroy(characterObj);
		characterObj = null;
		// onDone may be null; it runs after the model is cleared, so the callback already sees
		// IsAnimActive as false.
		if(onDone != null)onDone();
	}
}
