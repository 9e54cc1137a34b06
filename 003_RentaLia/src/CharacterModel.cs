/*
 * Spawns a character from a prefab under a given parent, gives it the configured animator override
 * controller, and turns off root motion so the animator does not move it.
 */
using UnityEngine;

public class CharacterModel : MonoBehaviour
{
	public GameObject characterModelPrefab;
	public AnimatorOverrideController characterController;

	public GameObject GetModel ( Vector3 position, Transform Parent )
	{
		GameObject characterModel = GameObject.Instantiate ( characterModelPrefab, position, Quaternion.identity, Parent ) as GameObject;
		// Instantiate placed the object at position in world space, so this reassignment makes the
		// same vector an offset from Parent instead.
		characterModel.transform.localPosition = position;
		characterModel.GetComponent<Animator> ().runtimeAnimatorController = characterController;
        characterModel.GetComponent<Animator>().applyRootMotion = false;
		return characterModel;
	}
}
