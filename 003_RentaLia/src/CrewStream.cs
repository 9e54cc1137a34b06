/*
 * Animates one crew icon along a spline: Init gives the drawer and the follower the same path,
 * CrewStreamMid adds score to the parent Victory roller, and CrewStreamDone destroys the object.
 */
using UnityEngine;

public class CrewStream : MonoBehaviour {
	public SplineDrawer splineDrawer;
	public SplineFollow splineFollower;
	public AutoImage icon;

	private PlayerThrowable playerThrowable;

	public void Init(Spline path, PlayerThrowable throwable){
		playerThrowable = throwable;

		splineDrawer.spline = path;
		splineFollower.movementSpline = path;

		icon.SetSprite (playerThrowable.icon); 
	}

	public void CrewStreamMid(){
		if (!Manager.Instance.levelData.levelDataObject.GetEndlessBalls ()) {
			GetComponentInParent<Victory> ().scoreRoller.Value += playerThrowable.GetScoreForNotShooting ();
		}
	}

	public void CrewStreamDone(){
		Destroy (gameObject);
	}
}
