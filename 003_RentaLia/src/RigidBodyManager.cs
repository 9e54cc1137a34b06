/*
 * Tracks every rigidbody in the scene in four parallel lists and watches them each fixed step.
 * Destroyed bodies are dropped, bodies that fall below the world are scored and removed, and a
 * small state machine forces bodies that wake from sleep to stay awake one more step. It can
 * freeze and unfreeze all bodies while keeping their velocities, and it can wait until everything
 * has settled. Collision reports pass through AddOnCollisionEnterEvent, which gathers them per
 * body pair in pooled arrays, and a coroutine hands each body's data to its registered listener
 * after the physics step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DestructibleStructure;

public class RigidBodyManager : MonoBehaviour, DestructibleStructure.IBlockDestroyed {
	/// <summary>
	/// Sleep-state codes for sleepStates. KEEPING_AWAKE counts down to AWAKE by one step.
	/// </summary>
	const int SLEEP = 0, AWAKE = 1, KEEPING_AWAKE = 2;

	public interface IOnCollision {
		void OnCollision(OnCollisionDataAll data);
	}

	public class OnCollisionData {
		public int instanceIDB;	// Rigidbody object being collided with
		public Rigidbody body;
		public List<Collider> colliders = new List<Collider>();
		public Vector3 impulseSum;
		/// <summary>
		/// Reads impulseSum.x, where AddOnCollisionEnterEvent stores the largest impact force for
		/// this pair.
		/// </summary>
		public float ImpactForce { get { return impulseSum.x;} }
		public float impulseSum2;
		public void Init() {			
			colliders.Clear();
			impulseSum = Vector3.zero;
			impulseSum2 = 0f;
		}
	}

	public class OnCollisionDataAll{
		public int instanceIDA;	// Rigidbody object we are observing
		public OnCollisionData[] collisions;
		public int collisionsCount;
		public OnCollisionDataAll(){
			collisionsCount = 0;
			// Starts with room for 8 partner bodies. AddOnCollisionEnterEvent doubles the array
			// when it fills.
			collisions = new OnCollisionData[8];
			for(int i=0; i < collisions.Length; i++)
				collisions[i] = new OnCollisionData ();
		}
		public void Init() { collisionsCount = 0; }
	}

	const float minVelocityForCollision = 0f;
	private bool wakebodies = false;

	/// <summary>
	/// These four lists are indexed together, so every add or remove must touch all of them at the
	/// same index.
	/// </summary>
	public List<Rigidbody> bodiesInScene = new List<Rigidbody>();
	public List<bool> isBodyInSceneKinematic = new List<bool>();
	public List<int> sleepStates = new List<int>();
	public List<Vector3> recordedVelocity = new List<Vector3>();

	static RigidBodyManager instance;

	OnCollisionDataAll[] onCollisionsAll;
	int onCollisionsAllCount = 0;

	MapReduce.NET.Collections.CustomDictionary<int, IOnCollision> collisionListeners = 
		new MapReduce.NET.Collections.CustomDictionary<int, IOnCollision>();

	/// <summary>
	/// Creates the manager on first access. AddComponent runs Awake at once, so the returned
	/// instance has already registered the scene's bodies.
	/// </summary>
	public static RigidBodyManager Instance{
		get{
			if(!instance)
				Init ();
			return instance;
		}
	}	

	public static void Init(){
		if (!instance) {
			GameObject RigidBodyObj = new GameObject ("RigidBody Manager");
			instance = RigidBodyObj.AddComponent<RigidBodyManager> ();
		}
	}

	void Awake()
	{
		// Registers every rigidbody present when the manager starts. Bodies created later must go
		// through AddRigidbody.
		foreach(var b in GameObject.FindObjectsOfType<Rigidbody>())
		{
			bodiesInScene.Add(b);
			isBodyInSceneKinematic.Add(b.isKinematic);
			recordedVelocity.Add(b.velocity);
			sleepStates.Add(AWAKE);
		}

		
		DestructibleStructure.Block.AddBlockDestroyListener(this);

		onCollisionsAllCount = 0;
		// A pool of 64 per-body collision records, reused every physics step instead of being
		// reallocated.
		onCollisionsAll = new OnCollisionDataAll[64];
		for(int i=0; i < onCollisionsAll.Length; i++)
			onCollisionsAll[i] = new OnCollisionDataAll ();

		StartCoroutine (ProcessOnCollisions ());
	}


	void OnDestroy()
	{		
		DestructibleStructure.Block.RemoveBlockDestroyListener(this);
	}
	
	/// <summary>
	/// Appends to all four parallel lists so their indices stay aligned.
	/// </summary>
	public void AddRigidbody (Rigidbody rBody){
		bodiesInScene.Add (rBody);
		isBodyInSceneKinematic.Add (rBody.isKinematic);
		recordedVelocity.Add (rBody.velocity);
		sleepStates.Add (AWAKE);
	}

	void handleBodyOffWorld(Rigidbody body)
	{
		DestructibleStructure.Block block;
		DestructibleStructure.DestructibleTower tower;

		// destructible tower and destructible tower block group
		// counts the entire stack as 1 block
		if( ComponentCacher.GetDestructibleTower( body.gameObject.GetInstanceID(), out tower ) )
		{
			for( int i = 0; i < tower.blockList.Length; ++i ) {
				if( tower.blockList[ i ]) {
					tower.blockList[ i ].ScoreBlockForFalling();
				}
			}	
		}
		else
		if( ComponentCacher.GetBlock( body.gameObject.GetInstanceID(), out block ) )
		{
			block.ScoreBlockForFalling();
		}
		else
		{
			// Eviction characters and block groups are checked separately, so a body with both
			// components scores both.
			GameLevelEvictionCharacter eviction = body.GetComponent<GameLevelEvictionCharacter>();
			if( eviction) {
				eviction.evictT.registerScoreForDestruction();
			}


			DestructibleTowerBlockGroup block_group = body.GetComponent<DestructibleTowerBlockGroup>();
			if( block_group )
			{
				for( int i = 0; i < block_group.children.Length; ++i ) {
					if( block_group.children[ i ]) {
						block_group.children[ i ].ScoreBlockForFalling();
					}
				}
			}
		}

		// Player balls are scored but not destroyed here. Every other body is destroyed through
		// its block, its DestructibleObject, or plain Destroy.
		if( !ComponentCacher.HasPlayerBall( body.gameObject.GetInstanceID() ) )
		{
			// let the top level block destruction handle destruction of a stacked block
			if (ComponentCacher.GetBlock( body.gameObject.GetInstanceID(), out block))
			{
				block.DestroyBlock(this.gameObject, false);
			}
			else
			{
				DestructibleObject dObj = body.GetComponent<DestructibleObject>();
				if(dObj){
					dObj.DestroyFromFall ();
				} else {
					Destroy( body.gameObject );
				}
			}
		}
	}



	void FixedUpdate()

	{
		for(int i = 0; i < bodiesInScene.Count; ++i)
		{			
			// Destroyed bodies compare equal to null. All four lists drop the same index and i
			// steps back, so the item that shifted into this slot is checked too.
			if ( bodiesInScene[i] == null) {

				isBodyInSceneKinematic.RemoveAt (i);
				bodiesInScene.RemoveAt (i);
				sleepStates.RemoveAt (i);
				recordedVelocity.RemoveAt (i);

				--i;
			} else if(bodiesInScene[i].position.y < -22.0f)
			{
				handleBodyOffWorld(bodiesInScene[i]);
			}
		}

		for(int i = 0; i < bodiesInScene.Count; ++i)
		{						
			Rigidbody r = bodiesInScene[i];
			bool isSkateboard = (bodiesInScene[i].transform.parent != null) && (bodiesInScene[i].transform.parent.gameObject.name == "Blah 001");
			bool isSleeping = r.IsSleeping();
			// Compares the stored state with the body's real sleep state each fixed step.
			switch( sleepStates[i] )
			{
			case SLEEP:
				// A body that was asleep and is now awake moves to KEEPING_AWAKE, forcing one
				// extra awake step.
				if(!isSleeping)
					sleepStates[i] = KEEPING_AWAKE;
				break;
			case AWAKE:
				if(isSleeping)
					sleepStates[i] = SLEEP;
				break;
			default:
				// KEEPING_AWAKE (2) drops to AWAKE (1) while the body is woken, then it is tracked
				// normally from the next step.
				--sleepStates[i];
				r.WakeUp();				
				break;
			}
		}
	}



	public void WakeBodies( ) {
		wakebodies = true;
	}

	public void MakeAllBodiesKinematic( bool kinematic = true ) 
	{
		for( int i = 0; i < bodiesInScene.Count; ++i )
		{
			if( bodiesInScene[ i ] != null )
			{				
				// A body that was kinematic at registration and is still kinematic is left alone.
				// Any other body is handled, and its flag is cleared so later calls keep handling
				// it.
				if( !isBodyInSceneKinematic[ i ] || !bodiesInScene[ i ].isKinematic )
				{
					isBodyInSceneKinematic[ i ] = false;

					// Freezing saves the current velocity. Unfreezing restores that saved velocity
					// before kinematic is turned off.
					if( kinematic )
						recordedVelocity[ i ] = bodiesInScene[ i ].velocity;
					else
						bodiesInScene[ i ].velocity = recordedVelocity[ i ];

					bodiesInScene[ i ].isKinematic = kinematic;
				}
			}
		}
	}
	
	/// <summary>
	/// Null bodies are skipped. An empty list counts as still.
	/// </summary>
	public bool AreBodiesStill( float movementThreshold = 0.1f )
	{
		for( int i = 0; i < bodiesInScene.Count; ++i )
		{			
			if( bodiesInScene[ i ] != null )
			{
				if( bodiesInScene[ i ].velocity.magnitude > movementThreshold )
					return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Waits minTime first, then checks once per frame, doubling the threshold each time a full
	/// thresholdIncreaseRate interval passes, up to thresholdMax.
	/// </summary>
	public IEnumerator WaitUntilBodiesStill( float minTime = 1.0f, float movementThreshold = 0.1f, float thresholdIncreaseRate = 1.0f,float thresholdMax = 4.0f)
	{
		yield return new WaitForSeconds( minTime );

		float duration = 0;
		float thresholdValue = movementThreshold;

		while (!AreBodiesStill (thresholdValue)) {
			

			if(thresholdIncreaseRate>0 && (duration/thresholdIncreaseRate) > 1.0f)
			{
				// The factor is 2 to the number of whole intervals passed, and the remainder is
				// kept. Example: threshold 0.1, rate 1, duration 1.2 gives 0.2 with 0.2 seconds
				// carried over.
				thresholdValue *= Mathf.Pow(2,Mathf.Floor(duration/thresholdIncreaseRate));
				duration %= thresholdIncreaseRate;

				//bound the threshold 
				if(thresholdValue > thresholdMax)
				{
					thresholdValue = thresholdMax;
				}

			
			}
			yield return 0;
			duration+=Time.deltaTime;
		}
	

	}


	#region IBlockDestroyed implementation

	public void OnBlockDestroyed (Block block, bool zoneDestroyed)
	{
		wakebodies = true;
	}

	#endregion

	public void AddListenerOnCollision (Rigidbody r, IOnCollision o)
	{
		// Listeners are keyed by the rigidbody's instance ID, so at most one listener is matched
		// per body.
		collisionListeners.Add (r.GetInstanceID (), o);
	}

	public void RemoveListenerOnCollision (Rigidbody r, IOnCollision o)
	{
		// Removal uses only the body's ID. The listener argument is not compared.
		collisionListeners.Remove (r.GetInstanceID ());
	}

	// Used for debris blast control
	public static float ComputeBallImpactForce(Rigidbody ballRbody, Collision collision)
	{
		// Twice the relative speed times the other body's mass. Example: relative speed 5 and mass
		// 2 give 20.
		return 2f * collision.relativeVelocity.magnitude * collision.rigidbody.mass;
	}

	public static float ComputeImpactForce(Rigidbody r1, Collision collision){
	
		Vector3 normal = collision.relativeVelocity;
		float x, y, z;
		x = normal.x;
		y = normal.y;
		z = normal.z;
		float normalMag = (x * x) + (y * y) + (z * z);
		// The relative velocity is normalised only above 0.1 in magnitude. Smaller vectors keep
		// their raw length as the direction.
		if (normalMag > 0.1f * 0.1f) {
			normalMag = Mathf.Sqrt (normalMag);
			x = x / normalMag;
			y = y / normalMag;
			z = z / normalMag;
		}

		Rigidbody r2 = collision.rigidbody;
		PhysicsPlayback p1,p2;

		ComponentCacher.GetPhysicsPlayback( ComponentCacher.UnityObj2ID(r1.gameObject), out p1);
		ComponentCacher.GetPhysicsPlayback( ComponentCacher.UnityObj2ID(collision.gameObject), out p2);
		
		float impactForce;
		float m1 = r1.mass;
		// A static collider has no Rigidbody and does not move, so r1's own mass stands in for it.
		float m2 = r2 ? r2.mass : m1;
		Vector3 v2 = p2 ? p2.lastVelocity : Vector3.zero;
		float diffM = m2 - m1;
		float totM = m1 + m2;
		// Elastic one-dimensional collision formula giving the second body's velocity afterward.
		// v2 is that body's recorded velocity, or zero when it has no PhysicsPlayback, while p1
		// must exist.
		float v1x = (v2.x * diffM + 2f * m1 * p1.lastVelocity.x) / totM;
		float v1y = (v2.y * diffM + 2f * m1 * p1.lastVelocity.y) / totM;
		float v1z = (v2.z * diffM + 2f * m1 * p1.lastVelocity.z) / totM;
		float diff1x = v1x - v2.x;
		float diff1y = v1y - v2.y;
		float diff1z = v1z - v2.z;
		
		// The second body's velocity change, taken against the direction and scaled by m2, gives
		// its momentum gain. Example: m1 = m2 = 1, p1 velocity (0,0,4), direction (0,0,-1) gives
		// 4.
		impactForce = (diff1x * -x + diff1y * -y + diff1z * -z) * m2;
		return impactForce;
	}

	/// <summary>
	/// Finds or claims a slot for r1, then a pair slot for r2, and keeps the largest impact force.
	/// ProcessOnCollisions delivers the gathered data once after the physics step.
	/// </summary>
	public void AddOnCollisionEnterEvent (Rigidbody r1, Rigidbody r2, Collider c1, Collider c2, Vector3 hitNormal, Vector3 hitPt, Vector3 impulse, Vector3 relativeVel){
		int r1val = -1;
		int r1id = r1.GetInstanceID();
		int r2id = r2.GetInstanceID();

		// get r1 index
		for (int i = 0; i < onCollisionsAllCount; ++i){
			if( onCollisionsAll[i].instanceIDA == r1id ){
				r1val = i;
				break;
			}
		}

		if (r1val == -1) {
			r1val = onCollisionsAllCount;
			// When the pool is full it doubles, keeping the old objects and filling only the new
			// slots.
			if (onCollisionsAllCount == onCollisionsAll.Length) {
				OnCollisionDataAll[] doubledArray = onCollisionsAll;
				onCollisionsAll = new OnCollisionDataAll[ onCollisionsAllCount*2];
				for (int i = 0; i < doubledArray.Length; ++i)
					onCollisionsAll [i] = doubledArray [i];
				for (int i = doubledArray.Length; i < onCollisionsAll.Length;++i)
					onCollisionsAll [i] = new OnCollisionDataAll ();
			}
			// A reused slot must be reset, since it still holds data from an earlier step.
			onCollisionsAll [onCollisionsAllCount].Init ();
			++onCollisionsAllCount;
		}

		// Get r2 index
		int r2val = -1;
		for (int i = 0; i < onCollisionsAll[r1val].collisionsCount; ++i)
		{
			if( onCollisionsAll[r1val].collisions[i].instanceIDB == r2id ){
				r2val = i;
				break;
			}
		}

		if (r2val == -1) {
			r2val = onCollisionsAll [r1val].collisionsCount;
			if (onCollisionsAll[r1val].collisionsCount == onCollisionsAll[r1val].collisions.Length) {
				OnCollisionData[] doubledArray = onCollisionsAll[r1val].collisions;
				onCollisionsAll[r1val].collisions = new OnCollisionData[ onCollisionsAll[r1val].collisionsCount*2];
				for (int i = 0; i < doubledArray.Length; ++i)
					onCollisionsAll [r1val].collisions[i] = doubledArray [i];
				for (int i = doubledArray.Length; i < onCollisionsAll[r1val].collisions.Length;++i)
					onCollisionsAll [r1val].collisions[i] = new OnCollisionData();
			}
			onCollisionsAll [r1val].collisions [onCollisionsAll [r1val].collisionsCount].Init ();
			++onCollisionsAll[r1val].collisionsCount;
		}
		
		// Set Data
		onCollisionsAll[r1val].instanceIDA = r1id;
		onCollisionsAll[r1val].collisions[r2val].instanceIDB = r2id;
		onCollisionsAll [r1val].collisions [r2val].body = r2;
		// Both colliders are appended on every report, so a pair with several contacts collects
		// repeated entries.
		onCollisionsAll [r1val].collisions [r2val].colliders.Add (c1);
		onCollisionsAll [r1val].collisions [r2val].colliders.Add (c2);


		// Compute impact force
		PhysicsPlayback p1,p2;
		ComponentCacher.GetPhysicsPlayback( ComponentCacher.UnityObj2ID(r1.gameObject), out p1);
		ComponentCacher.GetPhysicsPlayback( ComponentCacher.UnityObj2ID(r2.gameObject), out p2);
		Vector3 normal;
		// Falls back to the contact normal when relative speed is too small to give a stable
		// direction.
		if (relativeVel.magnitude > 0.1f) {
			normal = relativeVel;
			normal.Normalize ();
		} else
			normal = hitNormal;
		
		float impactForce;
		// Same momentum-gain formula as ComputeImpactForce, except it needs a PhysicsPlayback and
		// a rigidbody on both bodies.
		impactForce = Vector3.Dot (
			(p2.lastVelocity * (r2.mass - r1.mass) + 2f * r1.mass * p1.lastVelocity)
			/ (r1.mass + r2.mass) 					// total mass of both r1 and r2
			- p2.lastVelocity						// Other hit object # 2
			, normal*-1f) * r2.mass;

		//Find The Max Impact force of the 2.
		if (onCollisionsAll [r1val].collisions [r2val].impulseSum.x < impactForce) {
			onCollisionsAll [r1val].collisions [r2val].impulseSum.x = impactForce;
		}
	}

	IEnumerator ProcessOnCollisions()
	{		
		WaitForFixedUpdate yeildCommand = new WaitForFixedUpdate ();
		while(true)
		{
			// Runs after each physics step, once every collision report for that step has been
			// gathered.
			yield return yeildCommand;

			// Compute each frame
			for (int i = 0; i < onCollisionsAllCount; ++i) {
				IOnCollision dObj;
				// Only bodies with a registered listener are delivered, keyed by the observed
				// body's ID.
				if (collisionListeners.TryGetValue (onCollisionsAll [i].instanceIDA, out dObj)) {
					dObj.OnCollision (onCollisionsAll [i]);
				}
			}
			// Resetting the count frees every slot. Data objects are reused next step, so
			// listeners must read them during the call.
			onCollisionsAllCount = 0;
		}
	}
}
