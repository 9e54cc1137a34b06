/*
 * Opens itself as a popup and logs an event; dismissal fires the Animator's Out trigger, and
 * CloseAnimDone then closes it through the HUD.
 */
using UnityEngine;

public class WindTutorial : InGameTutorial {
	
	public override void Init ()
	{
		Manager.Instance.hud.OpenPopup (gameObject);

		GameMetrics.Instance.LogEvent ("WindTutorial", new Newtonsoft.Json.Linq.JObject ());
	}
	
	public void DismissPopup(){
		Animator anim = GetComponent<Animator> ();

		anim.SetTrigger ("Out");
	}

	public void CloseAnimDone(){
		GetComponentInParent<HUD> ().ClosePopup ();
	}
}
