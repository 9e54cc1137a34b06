/*
 * Base for the popup tutorials here; each subclass opens its popup in Init.
 */
using UnityEngine;

public abstract class InGameTutorial : MonoBehaviour{
	public abstract void Init ();
}
