/*
 * Runs the in-level HUD. Widget visibility is driven by bools on its Animator. Popups go through
 * OpenPopup and ClosePopup: one popup is current, later ones are created inactive and queued.
 * Closing the current popup shows the next one at end of frame, or, when none remain, releases the
 * touch screen and presents the wind. PlayLevel spends energy for a replay, guarded against
 * overlapping calls, or opens a refill popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;


public class HUD : MonoBehaviour
{
	/// <summary>
	/// Looked up under goal on every access; it is null until InitPercentGoal or InitEvictGoal
	/// creates one, and again after Clean destroys it.
	/// </summary>
	public GoalBar GoalWidget { get { return goal.GetComponentInChildren<GoalBar>(); } }

	public GameObject percentGoalPrefab;
	public GameObject evictGoalPrefab;
	public GameObject pausePrefab;
	public GameObject crewUnlockPrefab;
	public GoToUpgradeTutorial gotoUpgradeTutorialPrefab;
	public BreakBoxHudIcon BreakBoxIcon;

	public ValueRoller scoreWidget;
	public GameObject goal;
	public WindIndicator windIndicator;
	public CrewSelect crewSelect;
	public CancelArea cancelArea;
	public CrewUnlockAnim crewUnlockAnim;

	public GameObject victoryPrefab;
	public GameObject gameOverPrefab;

	public UniqueIDRef popupRef;
	public UniqueIDRef getMoreShotsRef;
	public UniqueIDRef notEnoughRef;
	/// <summary>
	/// First-in-first-out list of created but inactive popups waiting for popupObj to close.
	/// </summary>
	List<GameObject> queuedPopup = new List<GameObject>();
	[HideInInspector]
	public GameObject popupObj;

	public RectTransform topRightWidgetArea;
	public Animator slingAnimator;
	public Animator storeButtonsAnimator;

	public ValueRoller energyValueRoller;
	public ValueRoller coinsValueRoller;

	public UniqueIDRef rateGamePopupRef;
	public UniqueIDRef energyUseEffectRef;
	public int rateGameLevelNumber;


	bool crewOverride;
	/// <summary>
	/// Set while an energy-use effect plays, so a second PlayLevel call returns at once.
	/// </summary>
	bool nextLevelInProgres;

	void Update()
	{
		// Escape opens pause only when no popup is current and the TouchScreen's Up() returns
		// false.
		if (Input.GetKeyDown(KeyCode.Escape) && popupObj == null && !GetComponentInParent<TouchScreen>().Up())
		{
			PauseScreen();
		}
	}

	void Awake()
	{
		// Added in Awake and removed in OnDestroy so the static event stops calling a destroyed
		// HUD.
		Manager.onLevelStart += OnLevelStarted;
	}

	void OnDestroy()
	{
		Manager.onLevelStart -= OnLevelStarted;
	}

	private void OnLevelStarted()
	{
		BreakBoxIcon.Init();
	}

	public bool isPopupActive()
	{
		if (popupObj != null)
		{
			return true;
		}

		// Also checks the queue, so waiting popups count even when popupObj is null.
		return queuedPopup.Count > 0;
	}

	public void Clean()
	{
		GetComponentInParent<TouchScreen>().Clean();

		// Closes only the current popup; if others are queued, the next one becomes current.
		ClosePopup();

		goal.DestroyChildren();
	}

	public void VictorScreen()
	{
		GetComponentInParent<TouchScreen>().Screen(true, "HUD Popup");

		BurstDone();
	}

	void BurstDone()
	{
		// Deferred to end of frame, then hides the HUD and opens the victory popup with the
		// current game mode.
		StartCoroutine(WaitEndFrame(() =>
			{
				ShowHUD(false);
				// This local hides the field; OpenPopup itself sets the field when no other popup
				// is current.
				var popupObj = OpenPopup(victoryPrefab);
				var vic = popupObj.GetComponent<Victory>();

				vic.Init(Manager.Instance.gameMode);
			}));
	}

	IEnumerator WaitEndFrame(UnityEngine.Events.UnityAction waitAction)
	{
		yield return new WaitForEndOfFrame();

		waitAction();
	}

	public void GameOverScreen()
	{
		// if first tutorial level

		if (Manager.Instance.levelData.name == gotoUpgradeTutorialPrefab.tutorialLevelName && gotoUpgradeTutorialPrefab.IsValid())
		{
			gotoUpgradeTutorialPrefab.Init();
		}
		else
		{
			var popupObj = OpenPopup((GameObject)DataManager.Instance.LoadObjectSYNC(popupRef));
			var popup = popupObj.GetComponent<Popup>();

			// The generic popup wraps a RefillEnergy prefab: confirm reloads shots, watching an ad
			// grants one more, and cancel falls through to the game-over screen.
			var bum = popup.InitPrefab<RefillEnergy>(getMoreShotsRef);
			popup.Options(false, false, false);
			bum.onConfirm = Manager.Instance.ReloadShots;
			bum.onWatchAd = Manager.Instance.JustOneMore;
			bum.onCancel = ShowGameOver;
		}
	}

	private void ShowGameOver()
	{
		ShowHUD(false);
		GameObject popupObj = OpenPopup(gameOverPrefab);
	}

	public void PauseScreen()
	{
		// Ignored while a popup is current, so pause is never queued behind another popup.
		if (popupObj == null)
		{
			Manager.Instance.CancelShooting();
			OpenPopup(pausePrefab);
		}
	}

	public void UnlockCrew(PlayerThrowable throwable, UnityEngine.Events.UnityAction done, bool luckyFind)
	{
		// Only Gunk unlocks log the "unlock_crew" funnel step.
		if (throwable.type == PlayerThrowable.ThrowableType.Gunk)
		{
			JObject parameters = new JObject();

			JTokenWriter writer = new JTokenWriter(parameters);
			writer.WritePropertyName("step");
			writer.WriteValue("unlock_crew");

			GameMetrics.Instance.LogEvent("funnel_to_gameplay", parameters);
		}

		var popupObj = OpenPopup(crewUnlockPrefab);
		popupObj.GetComponent<CrewUnlock>().Init(crewUnlockAnim, throwable, done, luckyFind);
	}

	public void ShowRateGame()
	{
		// Shown on the first chapter at level rateGameLevelNumber; HasSeenRate is set before
		// opening, so it shows once.
		if(Chapter.CurrentChapter.GetChapterIndex() == 0 && Manager.Instance.levelData.levelDataObject.GetLevelIndex() == rateGameLevelNumber && !PlayerInventory.Instance.FindItemDataByType<GameOptions>().HasSeenRate)
		{
			PlayerInventory.Instance.FindItemDataByType<GameOptions>().HasSeenRate = true;

			var popupObj = OpenPopup((GameObject)DataManager.Instance.LoadObjectSYNC(popupRef));
			var popup = popupObj.GetComponent<Popup>();

			var lg = popup.InitPrefab<LoveGame>(rateGamePopupRef);
			popup.Options(false, false, false);
		}
	}

	public void PlayLevel(LevelDataObject level, Transform popupTransform, UnityEngine.Events.UnityAction onLevelSuccess, UnityEngine.Events.UnityAction onDone, RectTransform effectButton)
	{
		// A replay already in progress ends this request at once, calling only onDone.
		if (nextLevelInProgres)
		{
			onDone();
			return;
		}

		int cost = level.GetEnergyCost();

		// With cost 5 and 4 energy the refill popup opens; with 5 or more the effect starts with
		// -5, then onLevelSuccess and onDone run when it finishes.
		if (cost <= Energy.GetEnergy())
		{
			nextLevelInProgres = true;

			var effect = UnityEngine.Object.Instantiate(DataManager.Instance.LoadObjectSYNC<EnergyUseEffect>(energyUseEffectRef));
			effect.Init(-cost, effectButton.position, transform, () =>
			{
				nextLevelInProgres = false;
				onLevelSuccess();
				onDone();
			});
		}
		else
		{
			// The refill popup is created under popupTransform rather than through OpenPopup, so
			// it is not queued and popupObj is unchanged.
			var popupObj = GameObject.Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef), popupTransform, false) as GameObject;
			var popup = popupObj.GetComponent<Popup>();

			var bum = popup.InitPrefab<RefillEnergy>(notEnoughRef);
			popup.Options(true, true, false);
			// Close, cancel and confirm each call onDone, so a caller's guard such as Pause's
			// DoingSomething is released.
			popup.OnClose += () =>
			{
				onDone();
			};
			bum.onCancel += () =>
			{
				onDone();
			};
			bum.onConfirm += () =>
			{
				onDone();
			};
		}
	}

	public GameObject OpenPopup(GameObject prefab)
	{
		var title = GameObject.Instantiate(prefab, transform, false) as GameObject;
		// The first popup becomes current and takes the touch screen; later ones stay inactive in
		// the queue.
		if (popupObj == null)
		{
			Debug.Log("OPEN POPUP: " + prefab.name);
			popupObj = title;
			GetComponentInParent<TouchScreen>().Screen(true, "HUD Popup");
		}
		else
		{
			Debug.Log("QUEUE POPUP: " + prefab.name + " " + popupObj.name);
			title.SetActive(false);
			queuedPopup.Add(title);
		}

		return title;
	}

	public void ClosePopup()
	{
		if (popupObj != null)
		{
			if (popupObj.GetComponent<FireTutorial>() != null)
			{
				JObject parameters = new JObject();

				JTokenWriter writer = new JTokenWriter(parameters);
				writer.WritePropertyName("step");
				writer.WriteValue("start_game");

				GameMetrics.Instance.LogEvent("funnel_to_gameplay", parameters);
			}

			GameObject.Destroy(popupObj);

			if (queuedPopup.Count > 0)
			{
				// The next queued popup becomes current and is activated at end of frame rather
				// than immediately.
				popupObj = queuedPopup[0];
				queuedPopup.RemoveAt(0);

				// The fire tutorial logs "fire_tutorial" when it comes up from the queue and
				// "start_game" when it closes.
				if (popupObj.GetComponent<FireTutorial>() != null)
				{
					JObject parameters = new JObject();

					JTokenWriter writer = new JTokenWriter(parameters);
					writer.WritePropertyName("step");
					writer.WriteValue("fire_tutorial");

					GameMetrics.Instance.LogEvent("funnel_to_gameplay", parameters);
				}

				StartCoroutine(WaitEndFrame(() =>
					{
						popupObj.SetActive(true);
					}));
			}
			else
			{
				// With nothing queued, the touch screen is released and the wind is presented.
				popupObj = null;
				GetComponentInParent<TouchScreen>().Screen(false, "HUD Popup");

				PresentWind();
			}
		}
	}

	public bool CancelShot()
	{
		return cancelArea.CancelActive();
	}

	public void InitPercentGoal()
	{
		var goalObj = GameObject.Instantiate(percentGoalPrefab, goal.transform, false) as GameObject;
	}

	public void InitEvictGoal()
	{
		var goalObj = GameObject.Instantiate(evictGoalPrefab, goal.transform, false) as GameObject;
	}

	public void ShowHUD(bool show = true)
	{
		GetComponent<Animator>().SetBool("HUD Show", show);
	}

	public void HideHUDElements()
	{
		ShowScore(false);
		ShowGoal(false);
		ShowWind(false);
		ShowPause(false);
		ShowCrew(crewOverride);
		ShowEnergy(false);
		ShowCamera(false);

		// crewOverride applies to one call and is then cleared.
		crewOverride = false;
	}

	public void ShowScore()
	{
		ShowScore(true);
	}

	public void ShowScore(bool show)
	{
		GetComponent<Animator>().SetBool("Score Show", show);
	}

	public void ShowGoal()
	{
		ShowGoal(true);
	}

	public void ShowGoal(bool show)
	{
		GetComponent<Animator>().SetBool("Goal Show", show);

		// GoalWidget can be null after Clean; particles are stopped only when hiding.
		if (!show && GoalWidget)
		{
			GoalWidget.StopParticles();
		}
	}

	public void ShowWind()
	{
		ShowWind(true);
	}

	public void ShowWind(bool show)
	{
		var anim = GetComponent<Animator>();
		// While "Present Wind" is set, Wind Show requests are ignored so that the presentation
		// controls it.
		if (!anim.GetBool("Present Wind"))
		{
			anim.SetBool("Wind Show", show);
		}
	}

	/// <summary>
	/// Arms the presentation, so the next PresentWind blocks the touch screen for it instead of
	/// just spinning the indicator.
	/// </summary>
	public void ReadyWindPresent()
	{
		var hudAnim = GetComponent<Animator>();
		hudAnim.SetBool("Present Wind", true);
	}

	public void PresentWind()
	{
		var hudAnim = GetComponent<Animator>();
		bool presentWind = hudAnim.GetBool("Present Wind");
		hudAnim.SetBool("Present Wind", false);
		hudAnim.SetBool("Wind Show", true);

		if (presentWind)
		{
			// The touch screen is released again in PresentWindDone.
			GetComponentInParent<TouchScreen>().Screen(true, "Present Wind");
		}
		else
		{
			windIndicator.TweenToDirection();
		}
	}

	public void TriggerWindSpin()
	{
		windIndicator.TweenToDirection();
	}

	public void PresentWindDone()
	{
		windIndicator.WindDone();

		GetComponentInParent<TouchScreen>().Screen(false, "Present Wind");
	}

	public void ShowPause()
	{
		ShowPause(true);
	}

	public void ShowPause(bool show)
	{
		GetComponent<Animator>().SetBool("Pause Show", show);
	}

	public void ShowCrew()
	{
		ShowCrew(true);
	}

	public void ShowCrew(bool show)
	{
		GetComponent<Animator>().SetBool("Crew Show", show);
	}

	public void ShowEnergy()
	{
		ShowEnergy(true);
	}

	public void ShowEnergy(bool show)
	{
		GetComponent<Animator>().SetBool("Energy Show", show);
	}

	public void ShowCamera()
	{
		ShowCamera(true);
	}

	public void ShowCamera(bool show)
	{
		GetComponent<Animator>().SetBool("Camera Show", show);
	}

	public void ShowBreakBoxIcon()
	{
       BreakBoxIcon.gameObject.SetActive(true);
	}
     
    public void ShowBreakBoxIcon(bool show)
	{
        BreakBoxIcon.gameObject.SetActive(show);
	}

	public void ResetWind()
	{
	}

	public void ShowStoreButtons()
	{
		ShowStoreButtons(true);
	}

	public void ShowStoreButtons(bool show)
	{
		storeButtonsAnimator.SetBool("Show", show);
	}
}
