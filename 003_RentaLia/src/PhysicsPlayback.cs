using UnityEngine;

/// <summary>
/// Records its body's velocity every physics step, so collision code can read the motion from
/// before the impact, and can put that motion back (undoing the bounce off a block that broke).
/// Every body that takes part in collisions needs one.
/// </summary>
public class PhysicsPlayback : MonoBehaviour
{
    public Vector3 lastVelocity;
    public Vector3 lastAngularVelocity;

    protected Rigidbody rBody;

    /// <summary>
    /// Public and safe to call again: a tower made by a split calls it after filling in the
    /// recorded motion.
    /// </summary>
    public void Awake()
    {
        rBody = GetComponent<Rigidbody>();
        ComponentCacher.RegisterPhysicsPlayback(ComponentCacher.UnityObj2ID(gameObject), this);
    }

    void FixedUpdate()
    {
        SaveState();
    }

    public void SaveState()
    {
        if (!rBody)
        {
            rBody = GetComponent<Rigidbody>();
        }
        if (rBody)
        {
            lastVelocity = rBody.velocity;
            lastAngularVelocity = rBody.angularVelocity;
        }
    }

    public void PlaybackLastFrame()
    {
        if (!rBody)
        {
            rBody = GetComponent<Rigidbody>();
        }
        if (rBody)
        {
            rBody.velocity = lastVelocity;
            rBody.angularVelocity = lastAngularVelocity;
        }
    }
}
