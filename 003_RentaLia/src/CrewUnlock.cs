using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// HUD popup for a newly unlocked crew member. When the popup is shown it plays the unlock
/// animation; once that is done it calls back and closes the HUD popup.
/// </summary>
public class CrewUnlock : MonoBehaviour
{
	CrewUnlockAnim unlockAnim;
	PlayerThrowable throwable;
	UnityAction onDone;
	bool luckyFind;

	public void Init(CrewUnlockAnim anim, PlayerThrowable crew, UnityAction done, bool wasLuckyFind)
	{
		unlockAnim = anim;
		throwable = crew;
		onDone = done;
		luckyFind = wasLuckyFind;
	}

	// A queued popup is inactive, so this runs only once the HUD shows it.
	void Start()
	{
		unlockAnim.Init(throwable, AnimDone, luckyFind);
	}

	void AnimDone()
	{
		if (onDone != null)
		{
			onDone();
		}
		GetComponentInParent<HUD>().ClosePopup();
	}
}
