/*
 * Pause popup. On start it freezes time, shows the retry energy cost and the store buttons, and
 * hides the HUD. Close starts the out animation, and its OnClose animation event unfreezes time
 * and closes the popup. Close, Restart and Quit share the DoingSomething guard, so only one action
 * is taken at a time.
 */
using UnityEngine;
using TMPro;

public class Pause : MonoBehaviour
{
    public TextMeshProUGUI retryEnergyLabel;

	public AudioClip menuIn;
	public AudioClip menuOut;

	public GameObject replayButton;
	public GameObject collectRewardButton;

	bool DoingSomething;

	void Start()
	{
		Manager.Instance.PauseTime(true);
		retryEnergyLabel.text = Manager.Instance.levelData.levelDataObject.GetEnergyCost().ToString();

		AudioManager.Instance.PlaySound(menuIn);

		{
			var hud = GetComponentInParent<HUD>();
			hud.ShowStoreButtons();
			hud.ShowHUD(false);

			// When restarts are not allowed, the replay button is hidden and collectRewardButton
			// keeps its prefab state.
			if (Manager.Instance.allowRestarts)
			{
				replayButton.SetActive(true);
				collectRewardButton.SetActive(false);
			}
			else
			{
                replayButton.SetActive(false);
            }

		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape is ignored once the out animation has started.
			if (!GetComponent<Animator>().GetBool("Out"))
			{
				Close();
			}
		}
	}

	public void Close()
	{
		// Close sets the guard and never clears it, so Restart and Quit are ignored afterwards.
		if (DoingSomething)
			return;

		DoingSomething = true;
		Debug.Log("PAUSE: close");

		AudioManager.Instance.PlaySound(menuOut);

		GetComponent<Animator>().SetTrigger("Out");

		{
			var hud = GetComponentInParent<HUD>();
			hud.ShowStoreButtons(false);
			hud.ShowHUD(true);
		}
	}

	//on animation event
	public void OnClose()
	{
		Debug.Log("PAUSE: onclose");
		// Time resumes only when the out animation ends; the HUD then drops this popup and may
		// show the next queued one.
		Manager.Instance.PauseTime(false);
		GetComponentInParent<HUD>().ClosePopup();
	}

	public void Restart()
	{
		if (DoingSomething)
			return;

		DoingSomething = true;
		// Throwing is disabled before the energy check; the done callback clears DoingSomething,
		// so a declined or unaffordable replay lets the player choose again.
		Manager.Instance.AllowThrowing(false);

		Debug.Log("PAUSE: restart");

        GetComponentInParent<HUD>().PlayLevel(Manager.Instance.levelData.levelDataObject, transform, () =>
        {
            Debug.Log("PAUSE: restart2");
            // Time is unpaused and the HUD cleaned before the game restarts.
            Manager.Instance.PauseTime(false);
            GetComponentInParent<HUD>().Clean();
            Manager.Instance.RestartGame();
        },
        () => { DoingSomething = false; },
        transform.Find("Buttons/ReplayLayout/Replay/Energy/Icon").RectTransform());
        
	}

	public void Quit()
	{
		if (DoingSomething)
			return;

		DoingSomething = true;
		Manager.Instance.AllowThrowing(false);

		Debug.Log("PAUSE: quit");

		Manager.Instance.PauseTime(false);
		var hud = GetComponentInParent<HUD>();
		hud.Clean();
		// In break-box mode, every reward in the level is acquired before quitting.
		var breakbox = Manager.Instance.gameMode as GameLevelModeBreakBox;
		if (breakbox != null)
		{
			breakbox.AcuireAllRewardsInLevel();
		}

		MenuManager.menuParameters = new object[] { Chapter.CurrentChapter };
        MenuManager.startingMenu = "Level Select";
        Manager.Instance.QuitGame(true);
        
		
	}
}
