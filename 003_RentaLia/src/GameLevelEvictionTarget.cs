/*
 * Three cooperating components for an eviction target. The collider forwards its collision events
 * to any subscriber. The barrier copies the target character collider's pose on every physics step
 * and plays a hit animation and sound when struck. The character rights itself after staying
 * nearly still for a moment, and it registers destruction scoring when an impact exceeds the
 * target's break force. Destroying the collider destroys its parent, and destroying the character
 * destroys the target object.
 */
using UnityEngine;

public class EvictionTargetCollider : MonoBehaviour
{
    public delegate void OnCollisionEnterDel(Collision c);
    public event OnCollisionEnterDel onCollision;

    void OnCollisionEnter(Collision c)
    {
        if (onCollision != null)
            onCollision(c);
    }

    void OnDestroy()
    {
        // Removing the collider also removes its whole parent object.
        if (transform.parent) Destroy(transform.parent.gameObject);
    }
}

public class GameLevelEvictionBarrier : MonoBehaviour
{
    public GameLevelEvictionTarget target;
    public Animator anim;

    void FixedUpdate()
    {
        if (target)
        {
            // Copying the pose in FixedUpdate keeps the barrier aligned with the character
            // collider on each physics step.
            transform.position = target.characterColl.transform.position;
            transform.rotation = target.characterColl.transform.rotation;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        anim.SetTrigger("is_hit");
        AudioManager.Instance.PlaySound(target.bounceSound, 0f);
    }
}

public class GameLevelEvictionCharacter : MonoBehaviour
{
    public GameLevelEvictionTarget evictT;
    Rigidbody rBody;
    public bool enforceSitup;

    bool sittingUp;

    const float timeBeforeSitUp = .5f;
    const float timeToBeUpright = .5f;

    float timeFallenOver;

    Quaternion oldRot;
    Quaternion uprightRot;

    Transform centerP;
    
    void Awake()
    {
        rBody = GetComponent<Rigidbody>();
        // The body starts kinematic, and sit-up enforcement is forced on here, whatever the
        // inspector value.
        rBody.isKinematic = true;
        enforceSitup = true;
    }

    void Start()
    {
        evictT = transform.parent.GetComponent<GameLevelEvictionTarget>();

        rBody = GetComponent<Rigidbody>();

        centerP = Manager.FindChildWithName(transform, "CenterPoint");
    }

    void OnDestroy()
    {
        if (evictT) Destroy(evictT.gameObject);
    }

    void Update()
    {
        if (!enforceSitup) return;


        // Any speed above 0.2 resets the timer, so settle time only builds up while the body is
        // almost still.
        if (rBody.velocity.magnitude > .2f)
        {
            timeFallenOver = 0;
        }
        else
        {
            timeFallenOver += Time.deltaTime;
        }

        if (timeFallenOver > timeBeforeSitUp)
        {
            // The start rotation is captured once per sit-up; the target keeps only its yaw, so
            // pitch and roll go to zero.
            if(!sittingUp)
            {
                oldRot = evictT.characterPivot.transform.rotation;
                uprightRot = Quaternion.Euler(0, oldRot.eulerAngles.y, 0);
            }
            
            sittingUp = true;

            // With timeFallenOver at 0.75, t = (0.75 - 0.5) / 0.5 = 0.5, so the pivot is halfway
            // upright; Quaternion.Lerp clamps t above 1, so it then holds upright.
            evictT.characterPivot.transform.rotation = Quaternion.Lerp(oldRot, uprightRot, (timeFallenOver - timeBeforeSitUp) / timeToBeUpright);
        }
        else
        {
            sittingUp = false;
        }

        // The CenterPoint's position in this object's local space is subtracted from the pivot's
        // local position on each frame, including frames where sit-up is disabled.
        evictT.characterPivot.transform.localPosition -= transform.InverseTransformPoint(centerP.transform.position);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Impacts during warm-up never score.
        if (Manager.Instance.IsWarmingUp)
            return;

        float f = RigidBodyManager.ComputeImpactForce(rBody, collision);

        // Only impacts stronger than forceToBreak count; if the other object has PhysicsPlayback,
        // its last frame is played back before scoring.
        if (f > evictT.forceToBreak)
        {
            var pptb = collision.gameObject.GetComponent<PhysicsPlayback>();

            if (pptb)
            {
                pptb.PlaybackLastFrame();
            }
            evictT.registerScoreForDestruction();

        }
    }
}
