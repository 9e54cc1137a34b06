/*
 * Destroys this wall at start once the referenced throwable has at least one power upgrade, which
 * counts as the upgrade tutorial being done.
 */
using UnityEngine;

public class UpgradeTutorialInvisWall : MonoBehaviour 
{
	//------------------------------------------------
    public UniqueIDRef tutorialPlayerThrowable;
	//------------------------------------------------
	void Start()
	{
        PlayerThrowable tutorialPlayerThrowable = PlayerThrowable.GetThrowable(this.tutorialPlayerThrowable);
        // With zero upgrades the wall stays in place.
        bool bTutorialDone = tutorialPlayerThrowable.powerUpgrades > 0;

        if(bTutorialDone)
        {
            Destroy(gameObject);
        }
	}
}
