/*
 * Opens itself as a popup, plays the intro clip three times on Start, and closes through the
 * parent HUD.
 */
using UnityEngine;

public class FireTutorial : InGameTutorial {
	public AudioClip inClip;
	public AudioClip outClip;

	public override void Init ()
	{
		Manager.Instance.hud.OpenPopup (gameObject);
	}

	void Start(){
		AudioManager.Instance.PlaySound (inClip, 0.175f);
		AudioManager.Instance.PlaySound (inClip, 0.525f);
		AudioManager.Instance.PlaySound (inClip, 0.855f);
	}

	public void DismissPopup(){
		Animator anim = GetComponent<Animator> ();

		// The Out check keeps repeated dismissals from replaying the exit sound.
		if (!anim.GetBool ("Out")) {
			anim.SetBool ("Out", true);
			AudioManager.Instance.PlaySound (outClip, 0.0f);
		}
	}

	public void CloseAnimDone(){
		GetComponentInParent<HUD> ().ClosePopup ();
	}
}
