/*
 * Splits a fired ball into several copies partway through its flight. Start subscribes to the
 * manager's fire event, and the handler marks this ball as fired only when the event names this
 * object. Update then counts airborne time, and once lifeTime is reached Split runs a single time.
 * Each copy spawns at this ball's position and gets a velocity spread around a cone along the
 * current travel direction. It is initialised from this ball's settings and flagged as already
 * fired.
 */
using UnityEngine;
using DestructibleStructure;


public class ClusterBall : MonoBehaviour {

	public GameObject selfPrefab;
	public float lifeTime = 1.0f;
	public float coneAngle = 90.0f;
	public int numberToSplitInto = 3;
	float airBorneTime;

	bool fired;

	PlayerBall ball;
	bool splitOccured = false;
	// Use this for initialization
	void Start () {
		Manager.Instance.onBallFired += OnBallFired;
		ball = GetComponent<PlayerBall> ();
	}

	void OnDestroy()
	{
		// The manager can already be gone during teardown, so unsubscribing only happens if it
		// still exists.
		if (Manager.Instance) {
			Manager.Instance.onBallFired -= OnBallFired;
		}
	}

	void Update() {
		// splitOccured keeps the split to a single time even though Update keeps running after it.
		if (fired && !splitOccured) {
			airBorneTime += Time.deltaTime;
			if (airBorneTime >= lifeTime) {
				Split ();
			}
		}
	}

	void OnBallFired (PlayerBall ball, int ballsLeft){
		// This ball parameter hides the field of the same name, so the comparison checks the
		// event's ball, not the cached component.
		if (ball.gameObject == gameObject) {
			fired = true;
		}
	}

	void Split(){
		splitOccured = true;
		Vector3 currentDir = GetComponent<Rigidbody> ().velocity;
	

		// The radius of a circle at unit distance along forward whose edge lies at half the cone
		// angle; for 90 degrees, tan of about 45 degrees gives roughly 1.
		float radius = Mathf.Tan (DegreeToRadian (coneAngle / 2.0f));

		Vector3 normalVector = Vector3.forward;

		for (int i = 0; i < numberToSplitInto; ++i) {
			
			// Spaces the copies evenly around the circle: with 3 copies, i = 1 gives theta of
			// about 2.09 rad, roughly 120 degrees.
			float theta = 2 * (3.14f/numberToSplitInto) * i;
			float x = normalVector.x + radius * Mathf.Cos (theta);
			float y = normalVector.y + radius * Mathf.Sin (theta);
			Quaternion rotaion = Quaternion.LookRotation (currentDir, Vector3.up);
			// The point on the circle at z = 1 is rotated from local forward into the current
			// travel direction, then normalised to give a unit direction.
			Vector3 randomDirection = (rotaion * new Vector3 (x, y, normalVector.z)).normalized;

			GameObject newBall = GameObject.Instantiate (selfPrefab, transform.position, rotaion);

			// VelocityChange ignores mass, so each copy moves at this ball's speed in its own
			// direction.
			newBall.GetComponent<Rigidbody> ().AddForce (randomDirection * currentDir.magnitude, ForceMode.VelocityChange);
			PlayerBall pBall = newBall.GetComponent<PlayerBall> ();
			pBall.Init (ball.throwable, ball.isUsingPowerups);
			pBall.setBallFired (true);

		}

	}

	float DegreeToRadian(float angle){
		return (3.14f*angle) / 180.0f;
	}
}
