using UnityEngine;
using DestructibleStructure;

/***
 * 
 * @class SpecialBlock
 * 
 * script to add to specel block to make it be destroyed by a ball.
 * 
 * This script does not handle forces being applied from explosions and bullets.... for now
 */
public abstract class SpecialBlock : MonoBehaviour {

	private bool destroyed = false;

    protected DestructibleTowerBlock block;

	public virtual void Start () {

        block = GetComponent<DestructibleTowerBlock>();

	}

    protected abstract void RewardSpecial(bool lucky);
    protected abstract void PlayDestroyEffect(bool lucky);
    public abstract void CopyFrom(SpecialBlock go);
    public abstract void SetFromConfig(SpecialBlockConfig config);

    /// <summary>
    /// Rewards only once per block. A lucky roll grants the reward a second time with lucky set:
    /// LuckFindChance 0.2 doubles about one kill in five.
    /// </summary>
    public void Kill(PlayerBall playerBall)
    {
        if (!destroyed)
        {
            bool luckyFind = Random.Range(0f, 1f) < playerBall.LuckFindChance;
            destroyed = true;
            RewardSpecial(false);
            if (luckyFind)
            {
                RewardSpecial(true);
            }
            PlayDestroyEffect(luckyFind);
            // A block belonging to a structure is not destroyed here.
            if (block == null || !block.structure)
            {
                Destroy(gameObject);
            }
        }
    }

	void OnCollisionEnter(Collision collision)
	{
        PlayerBall playerBall;
        ComponentCacher.GetPlayerBall(collision.gameObject.GetInstanceID(), out playerBall);

        if (playerBall)
        {
            Explodable explodable = playerBall.GetComponent<Explodable>();
            // Balls with an Explodable never kill a special block by contact.
            if (explodable)
                return;

            Kill(playerBall);
        }
	}

}
