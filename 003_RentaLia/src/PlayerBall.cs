using UnityEngine;

/// <summary>
/// A thrown crew member. Init turns the crew's upgrade levels into the ball's power (its mass),
/// luck, point multiplier and wind resistance. Once fired, the level's wind pushes it.
/// </summary>
public class PlayerBall : MonoBehaviour
{
    public PlayerThrowable.BallType type;
    /// <summary>
    /// Loosens any tower block it hits, whatever the force.
    /// </summary>
    public bool alwaysBreakTowers;
    public float CollisionRadius = 0.5f;

    /// <summary>
    /// Mass at no power upgrades and at upgradeMax.
    /// </summary>
    public float powerMin = 1f;
    public float powerMax = 3f;
    /// <summary>
    /// Chance of a lucky find at no luck upgrades and at upgradeMax.
    /// </summary>
    public float luckMin = 0f;
    public float luckMax = 0.5f;

    [HideInInspector] public PlayerThrowable throwable;
    [HideInInspector] public bool isUsingPowerups;
    [HideInInspector] public float Power;
    [HideInInspector] public float LuckFindChance;
    /// <summary>
    /// Scales the points this ball earns.
    /// </summary>
    [HideInInspector] public float PointsMultiplier = 1f;
    /// <summary>
    /// 0 feels the whole wind, 1 none of it.
    /// </summary>
    [HideInInspector] public float windResistance;

    protected bool ballFired;
    protected Rigidbody body;
    protected Collider myCollider;
    protected PhysicsPlaybackBall playBack;

    private bool hasCollided;

    protected virtual void Start()
    {
        CacheComponents();
    }

    protected virtual void OnDestroy()
    {
        ComponentCacher.Unregister(ComponentCacher.UnityObj2ID(gameObject));
    }

    private void CacheComponents()
    {
        body = GetComponent<Rigidbody>();
        myCollider = GetComponent<Collider>();
        playBack = GetComponent<PhysicsPlaybackBall>();
        ComponentCacher.RegisterPlayerBall(ComponentCacher.UnityObj2ID(gameObject), this);
    }

    /// <summary>
    /// Each stat runs from its minimum to its maximum over the upgrade range; power-ups can take
    /// it past the maximum. With upgradeMax 10 and 5 power ticks, power is halfway.
    /// </summary>
    public virtual void Init(PlayerThrowable throwable, bool isUsingPowerups)
    {
        this.throwable = throwable;
        this.isUsingPowerups = isUsingPowerups;
        CacheComponents();

        UpgradesData data = throwable.upgradesData;
        Power = StatValue(powerMin, powerMax, PlayerThrowable.StatType.POWER);
        LuckFindChance = StatValue(luckMin, luckMax, PlayerThrowable.StatType.LUCK);
        PointsMultiplier = StatValue(data.ballPointsMultiplierMin, data.ballPointsMultiplierMax, PlayerThrowable.StatType.POINT_BOOST);
        windResistance = StatValue(data.ballWindResistanceMin, data.ballWindResistanceMax, PlayerThrowable.StatType.WIND);
        SetMass();
    }

    private float StatValue(float min, float max, PlayerThrowable.StatType stat)
    {
        int ticks = throwable.GetUpgardeTicks(isUsingPowerups, stat);
        return min + (max - min) * (ticks / (float)throwable.upgradesData.upgradeMax);
    }

    public void SetMass()
    {
        body.mass = Power;
    }

    public void setBallFired(bool fired)
    {
        ballFired = fired;
    }

    protected virtual void FixedUpdate()
    {
        if (ballFired)
        {
            body.AddForce(Manager.Instance.FinalWindVector * Mathf.Clamp01(1f - windResistance), ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// The first thing a fired ball hits is recorded for the shot's stats.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision collision)
    {
        if (!ballFired || hasCollided)
        {
            return;
        }
        hasCollided = true;
        Manager.Instance.levelStats.firstCollision(collision);
    }
}
