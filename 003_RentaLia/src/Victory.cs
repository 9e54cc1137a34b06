/*
 * Runs the level-won screen. Init settles the results once: it writes score, stars, energy, coins
 * and break boxes to the player inventory and saves it, while the HUD coin and energy rollers are
 * held back so they don't jump ahead. ScoreIn and InAnimDone, called from outside, roll the score,
 * hook star sounds to score thresholds and start the crew stream. CrewStreamDone then runs
 * WaitRewards, which shows the rewards, streams energy and coins, offers or applies coin doubling
 * and raises the buttons. A rewarded ad, handled by WatchAd and its callbacks, doubles the coins
 * through PostAdd, and Replay, Next and Quit leave the screen.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using I2.Loc;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using ads;


public class Victory : MonoBehaviour {
	public ValueRoller							scoreRoller;
	public Image[]								stars;
	public AudioClip							winMusic;
	public AudioClip							winMusicLoop;
	public AudioClip							bronzeStar;
	public AudioClip							silverStar;
	public AudioClip							goldStar;
	public AudioClip							rewardSound;
	public AudioClip							coinStreamSound;
	public AudioClip							buttonsUpSound;
	public AudioClip							doublerInSound;
	public Sprite								blockSprite;
	public Sprite								starSprite;
	public Sprite								destructionSprite;
	public Rewards								rewards;
	public GameObject							rewardPrefab;
	public GameObject							plusPrefab;
	public CrewStreamSpawner					crewStreamSpawner;
	public GameObject							coinsPathEnd;
	public GameObject							watchAdFailPopupPrefab;
	public TextMeshProUGUI						replayEnergyLabel;
	public TextMeshProUGUI						nextEnergyLabel;
	public GameObject							nextEnergyBanner;
	public AutoImage							nextImage;
	public Sprite								chapterSprite;
	public Transform[]							energyStreamStartNodes;
	public Transform[]							coinStreamStartNodes;
	
	private List<Reward>						coinsRewards	= new List<Reward>();
	private LevelDataObject						levelDataObject;
	private LevelDataObject						nextLevel;
	private Chapter								nextChapter;
	/// <summary>
	/// Total score minus the bonus for unused crew; ScoreIn shows it unless the EndlessAllBalls
	/// preference is set.
	/// </summary>
	private int									levelScore;
	private int									scoreForRemainingCrew;
	private int									highscore;
	private int									totalStars;
	/// <summary>
	/// Stars gained beyond the level's previous best, never below zero; Init uses it for the energy
	/// bonus.
	/// </summary>
	private int									starsEarned;
	private int									coinsEarned;
	private int									energyEarned;
	/// <summary>
	/// When true, Silver and Gold are judged from the rolled score against the level thresholds;
	/// otherwise from totalStars.
	/// </summary>
	private bool								assignStarsFromScore;
	private GameLevelMode 						gameLevelMode;
	
	/// <summary>
	/// Inventory item whose ownership doubles coins automatically and suppresses the ad offer.
	/// </summary>
	public UniqueIDRef							coinDoublerRef;


 /// <summary>
 /// Settles every result before any reward animation, so all inventory changes land before
 /// SaveInventory. The HUD rollers are frozen first so their displayed totals only catch up in
 /// EnergyStreamDone and CoinsStreamDone.
 /// </summary>
 public void Init(GameLevelMode gameLevelMode) {	
		HUD hud = GetComponentInParent<HUD>();
		// autoUpdate is turned back on only in EnergyStreamDone, CoinsStreamDone and OnDestroy,
		// after the rollers have been advanced by the earned amounts.
		hud.energyValueRoller.GetComponent<SyncInventoryAmount>().updateFlag = false;
		hud.energyValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = false;
		hud.coinsValueRoller.GetComponent<SyncInventoryAmount>().updateFlag = false;
		hud.coinsValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = false;
		this.gameLevelMode = gameLevelMode;
		levelDataObject = Manager.Instance.levelData.levelDataObject;
		replayEnergyLabel.text = levelDataObject.GetEnergyCost().ToString();
		
		// Adds the level to the inventory if it is absent, so the FindItem lookup below returns an
		// entry.
		if (!PlayerInventory.Instance.HasItem(levelDataObject as PlayerInventoryItemType)) {
			PlayerInventory.Instance.AddItem(levelDataObject as PlayerInventoryItemType, 1);
		}
		
		// levelData holds the stored record from earlier plays; its starsEarned is read below
		// before RecordScore receives the new result.
		LevelDataObject levelData = PlayerInventory.Instance.FindItem(levelDataObject.gameObject).ItemType.GetComponent<LevelDataObject>();		
		nextLevel = levelDataObject.GetNextLevel();
		if (nextLevel != null) {
			Debug.Log("NEXT LEVEL: " + levelDataObject.name + " " + nextLevel.name);
			// Makes the next level the current one in GameOptions.
			PlayerInventory.Instance.FindItemDataByType<GameOptions>().CurrentLevel = nextLevel.GetComponent<UniqueID>().ID;
			nextEnergyLabel.text = nextLevel.GetEnergyCost().ToString();
		} else {
			// At the end of a chapter the energy cost banner is hidden, Next shows the chapter
			// sprite, and the following chapter is kept for Next.
			nextEnergyBanner.SetActive(false);
			nextImage.SetSprite(chapterSprite);
			nextChapter = Chapter.CurrentChapter.GetNextChapter();	
		}
		
		GoalProgress goalProgress = gameLevelMode.GetGameGoalProgress();
		int chapterGoldEarned = Chapter.CurrentChapter.GoldEarned(levelData.starsEarned, goalProgress.starsAchieved);
		totalStars = goalProgress.starsAchieved;
		// Only stars above the previous best count as new: a best of 1 and a result of 3 give 2,
		// and a worse result gives 0.
		starsEarned = Mathf.Max(0, totalStars - levelData.starsEarned);
		levelData.RecordScore(goalProgress.GetTotalScore(), goalProgress.starsAchieved);
		scoreForRemainingCrew = goalProgress.scoreFromRemainingBalls;
		// Splits the score into the level part and the bonus for unused crew: a total of 1500 with
		// a 300 crew bonus leaves levelScore at 1200, while highscore keeps the full 1500.
		levelScore = goalProgress.GetTotalScore() - scoreForRemainingCrew;
		highscore = goalProgress.GetTotalScore();
		assignStarsFromScore = goalProgress.starsEarnedByScore;
		
		int blocksDestroyed = Manager.Instance.gameMode.GetBlocksDestroyed();
		// Block coins are rounded to a whole number: 0.3 per block times 17 blocks is 5.1, which
		// gives 5.
		int destructionCoinsEarned = Mathf.RoundToInt(Chapter.CurrentChapter.goldEarnedPerBlock * blocksDestroyed);

		ItemInventory obtainedInventory = Manager.Instance.gameMode.GetGameGoalProgress().ObtainedInventory;
		int coinsGained = 0;
		
		// Sorts the level pickups. Coins go to coinsGained and energy accumulates into
		// energyEarned. Break boxes get a reward entry and have their amount added under their
		// rarity id, and other items are ignored here.
		foreach (PlayerInventoryItem item in obtainedInventory.Items) {
			if (item.ItemType.GetComponent<Coins>() != null) {
				coinsGained = obtainedInventory.GetItemAmount(item.ItemType);
			} else if (item.ItemType.GetComponent<Energy>() != null) {
				energyEarned += obtainedInventory.GetItemAmount(item.ItemType);
			} else {
				BreakBoxCurrency breakBox = item.ItemType.GetComponent<BreakBoxCurrency>();
				if(breakBox != null) {
					rewards.AddBreakBox (breakBox);
					BreakBoxCurrency.AddAmount(item.Amount, breakBox.rarity.rarityId);
				}
			}
		}
		
		// victory points
		energyEarned += (int)Mathf.Ceil(levelDataObject.GetEnergyCost() * (starsEarned == 1 ? 0.2f : starsEarned == 2 ? 0.6f : starsEarned == 3 ? 1.5f : 0f));
		// The bonus above is a share of the level's energy cost by new stars: 1 star gives 20%, 2
		// give 60% and 3 give 150%, rounded up, so a cost of 4 with 2 new stars adds ceil(2.4) =
		// 3. The reward entry appears only when energy was earned, and it is passed starsAchieved
		// minus one.
		if (energyEarned > 0) {
			rewards.AddEnergy(energyEarned, goalProgress.starsAchieved-1);
		}
		// The inventory and Manager are updated even when energyEarned is zero.
		Energy.AdjustEnergy(energyEarned);
		Manager.Instance.Victory(energyEarned);
		
		// add all the coins together into a single coin
		if (coinsGained > 0) {
			// Block pickups show as one coin reward with the block sprite drawn at 0.7 scale.
			Reward reward = rewards.AddCoins(coinsGained, rewards.blockSprite);
			reward.icon.scale = 0.7F;
			reward.icon.AdjustImage();
		}
		
		if (chapterGoldEarned > 0) {
			// Chapter gold uses the star sprite for the stars achieved, for example the third
			// sprite for 3 stars.
			rewards.AddCoins(chapterGoldEarned, rewards.starSprites[goalProgress.starsAchieved-1]);
		}
		
		if (destructionCoinsEarned > 0) {
			rewards.AddCoins(destructionCoinsEarned, rewards.destructionSprite);
		}
		// coinsEarned is the single total reused by the ad offer, DoubleCoins, the metrics events
		// and CoinsStreamDone.
		coinsEarned = destructionCoinsEarned + coinsGained + chapterGoldEarned;
		Coins.AdjustCoins(coinsEarned);
		
		// Loads the first registered ChapterList and runs its chapter check now that this level's
		// record is updated.
		ChapterList chapterList = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
		chapterList.CheckChapters();
		// save SYNC
		PlayerInventory.Instance.SaveInventory();
		
		// Sync all the star panels
		GetComponentInParent<HUD>().storeButtonsAnimator.GetComponentInChildren<SyncStars>().UpdateStars();
		
		AudioManager.Instance.PlayMusic(winMusicLoop, 0F);
		AudioManager.Instance.PlayMusicOnce(winMusic, 0F);
	}
	
	/// <summary>
	/// Re-enables roller auto updates if the screen goes away before the streams finish; the HUD
	/// may already be gone, so it is checked first.
	/// </summary>
	void OnDestroy() {		
		HUD hud = GetComponentInParent<HUD>();
		if(hud) {
			hud.energyValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = true;
			hud.coinsValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = true;
		}
	}
	
	
	private Reward AddReward(Sprite icon, Sprite currencyIcon, int amount) {
		Reward reward = ((GameObject)Instantiate(rewardPrefab, rewards.transform, false)).GetComponent<Reward>();
		reward.icon.SetSprite(icon);
		reward.currencyIcon.SetSprite(currencyIcon);
		reward.amount.Value = amount;
		reward.GetComponent<Animator>().speed = 0;
		return reward;
	}
	
	private void AddPlus() {
		if (rewards.transform.childCount > 0) {
			GameObject plus = ((GameObject)Instantiate(plusPrefab, rewards.transform, false));
			plus.GetComponent<Animator>().speed = 0;
		}
	}
	
	/// <summary>
	/// Asks the HUD to start this level again, passing a callback that cleans the HUD and restarts
	/// the game, along with the Energy icon under the Replay button.
	/// </summary>
	public void Replay() {
		GetComponentInParent<HUD>().PlayLevel(levelDataObject, transform, delegate() {
			HUD hud = GetComponentInParent<HUD>();
			hud.Clean();
			Manager.Instance.RestartGame();
		}, delegate() {}, transform.Find("Buttons/Replay/Energy/Icon").RectTransform());
	}
	
	/// <summary>
	/// With a next level, starts it the same way Replay does; otherwise leaves for the Chapter
	/// Select menu and hands over the next chapter when there is one.
	/// </summary>
	public void Next() {
		if (nextLevel != null) {
			GetComponentInParent<HUD>().PlayLevel(nextLevel, transform, delegate() {
				HUD hud = GetComponentInParent<HUD>();
				hud.Clean();
				Manager.Instance.NextLevel(nextLevel);
			}, delegate() {}, transform.Find("Buttons/Next/Energy/Icon").RectTransform());
		} else {
			if (nextChapter != null) {
				MenuManager.menuParameters = new object[] { nextChapter };
			}
			MenuManager.startingMenu = "Chapter Select";
			MenuManager.loadLastMenuOnStart = false;
			GetComponentInParent<HUD>().Clean();
			Manager.Instance.QuitGame(false);
		}
	}
	
	/// <summary>
	/// Returns to Level Select with the current chapter as the menu parameter.
	/// </summary>
	public void Quit() {
		GetComponentInParent<HUD>().Clean();
		MenuManager.menuParameters = new object[] { Chapter.CurrentChapter };
		MenuManager.startingMenu = "Level Select";	
		Manager.Instance.QuitGame(true);
	}
	
	/// <summary>
	/// With EndlessAllBalls unset, the roller shows only levelScore; when it is set, the roller
	/// shows the full highscore including the crew bonus. Crew are shown only if some remain.
	/// </summary>
	public void ScoreIn() {
		if (SecPlayerPrefs.SecurePlayerPrefs.GetInt("EndlessAllBalls", 0) == 0) {
			scoreRoller.Value = levelScore;
		} else {
			scoreRoller.Value = highscore;
		}
		HUD hud = GetComponentInParent<HUD>();
		if (hud.crewSelect.RemainingCrew() > 0) {
			hud.ShowCrew(true);
		}
	}
	
	/// <summary>
	/// The animator bool keeps the star sound from playing twice.
	/// </summary>
	private void Bronze() {
		Animator anim = GetComponent<Animator>();
		if (!anim.GetBool("Bronze Star")) {
			anim.SetBool("Bronze Star", true);
			AudioManager.Instance.PlaySound(bronzeStar, 0F);
		}
	}
	
	private void Silver() {
		Animator anim = GetComponent<Animator>();
		// Score-based stars need the rolled value to reach TwoStarScore; otherwise a totalStars of
		// 2 or more lights silver.
		if (!anim.GetBool("Silver Star") && assignStarsFromScore && scoreRoller.Value >= gameLevelMode.TwoStarScore || !assignStarsFromScore && totalStars >= 2) {
			anim.SetBool("Silver Star", true);
			AudioManager.Instance.PlaySound(silverStar, 0F);
		}
	}
	
	private void Gold() {
		Animator anim = GetComponent<Animator>();
		// Same test as Silver, using ThreeStarScore or three stars.
		if (!anim.GetBool("Gold Star") && assignStarsFromScore && scoreRoller.Value >= gameLevelMode.ThreeStarScore || !assignStarsFromScore && totalStars >= 3) {
			anim.SetBool("Gold Star", true);
			AudioManager.Instance.PlaySound(goldStar, 0F);
		}
	}
	
	/// <summary>
	/// Maps each star threshold to its handler in the roller's valueAction table, then starts the
	/// crew stream, which calls CrewStreamDone when it finishes.
	/// </summary>
	public void InAnimDone() {	
		scoreRoller.valueAction[gameLevelMode.OneStarScore] = Bronze;
		scoreRoller.valueAction[gameLevelMode.TwoStarScore] = Silver;
		scoreRoller.valueAction[gameLevelMode.ThreeStarScore] = Gold;
		crewStreamSpawner.Init(CrewStreamDone);
		
	}
	
	private void CrewStreamDone() {
		GetComponentInParent<HUD>().ShowCrew(false);
		
		StartCoroutine(WaitRewards());
	}
	
	/// <summary>
	/// Runs the reward sequence in order: reward entries in, store buttons, energy stream, coin
	/// stream, doubling, then buttons. The waits use real time, so they proceed whatever
	/// Time.timeScale is.
	/// </summary>
	private IEnumerator WaitRewards() {
		
		yield return StartCoroutine(rewards.RewardsIn());


		GetComponentInParent<HUD>().ShowStoreButtons(true);

		
		// A stream plays only for a currency that produced a reward node, and its start nodes are
		// moved onto that node first.
		if (rewards.energyNode != null) {
			yield return new WaitForSecondsRealtime(0.5F);
			foreach (Transform streamStartNode in energyStreamStartNodes) {
				streamStartNode.RectTransform().position = rewards.energyNode.position;
			}
			GetComponent<Animator>().SetTrigger("Energy Stream");
		}
		
		if (rewards.coinNode != null) {
			yield return new WaitForSecondsRealtime(0.5F);
			foreach (Transform streamStartNode in coinStreamStartNodes) {
				streamStartNode.RectTransform().position = rewards.coinNode.position;
			}
			GetComponent<Animator>().SetTrigger("Coins Stream");
			AudioManager.Instance.PlaySound(coinStreamSound, 0F);
		}
		
		//double the reward here... trigger animation overlay here
		yield return new WaitForSecondsRealtime(1.0F);

		// An available ad offer takes priority. Without it, owning the coin doubler doubles the
		// coins at once, but only when a coin reward exists.
		if (ShowAdsPanel()) {
			yield return new WaitForSecondsRealtime(0.5F);
		} else if (PlayerInventory.Instance.FindItem(coinDoublerRef) != null) {
			if (rewards.coinNode != null) {
				yield return StartCoroutine(DoubleCoins(true));
			}
		}
		
		ShowButtons();
		yield return new WaitForSecondsRealtime(0.5F);
	}
	
	public void ShowButtons() {
		GetComponent<Animator>().SetBool("Buttons", true);
		GetComponent<Animator>().SetBool("Facebook", true);
		AudioManager.Instance.PlaySound(buttonsUpSound, 0F);
	}

	/// <summary>
	/// The offer needs coins to double, no coin doubler owned, and the double_coins_video ad ready.
	/// </summary>
	public bool ShowAdsPanel() {
		if (coinsEarned > 0 && PlayerInventory.Instance.FindItem(coinDoublerRef) == null && AdSupport.isAdReady("double_coins_video")) {	
			GetComponent<Animator>().SetBool("Ads Panel", true);
			AudioManager.Instance.PlaySound(doublerInSound, 0F);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Subscribes to the three ad events and shows the ad; the dismiss and fail handlers each
	/// remove all three subscriptions.
	/// </summary>
	public void WatchAd() {
		transform.Find("Watch Ad/Button").GetComponent<SquishButton>().enabled = false;

		AdSupport.onAdDidShow += AdSupport_AdDidShow;
		AdSupport.onAdDidDismiss += AdSupport_onAdDidDismiss;
		AdSupport.onAdDidFail += AdSupport_onAdDidFail;
		AdSupport.showPlacement("double_coins_video", string.Empty, false, true);
	}
	
	/// <summary>
	/// Grants coinsEarned a second time, so 40 earned becomes 80 in the inventory, then splits the
	/// coin reward and streams it again; CoinsStreamDone later adds coinsEarned to the roller once
	/// more.
	/// </summary>
	private IEnumerator DoubleCoins(bool showDoubler = false) {
		WaitForSecondsRealtime halfSecond = new WaitForSecondsRealtime(0.5F);
		HUD hud = GetComponentInParent<HUD>();
		hud.coinsValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = false;
		Coins.AdjustCoins(coinsEarned);
		AudioManager.Instance.PlaySound(doublerInSound, 0F);
		yield return StartCoroutine(rewards.SplitCoins(showDoubler));
		yield return halfSecond;

		foreach (Transform streamStartNode in coinStreamStartNodes) {
			streamStartNode.RectTransform().position = rewards.coinNode.position;
		}

		GetComponent<Animator>().SetTrigger("Coins Stream");
		AudioManager.Instance.PlaySound(coinStreamSound, 0F);
	}
	
	/// <summary>
	/// Closes the ad panel and starts the doubling without the doubler visual.
	/// </summary>
	public void PostAdd() {
		GetComponent<Animator>().SetBool("Ads Panel", false);
		AudioManager.Instance.PlaySound(doublerInSound, 0F);
		StartCoroutine(DoubleCoins(false));
	}
	
	/// <summary>
	/// Advances the HUD roller by the energy Init already added to the inventory, then lets it sync
	/// again.
	/// </summary>
	public void EnergyStreamDone() {
		HUD hud = GetComponentInParent<HUD>();
		hud.energyValueRoller.Value += energyEarned;
		hud.energyValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = true;
	}
	
	public void CoinsStreamDone() {
		HUD hud = GetComponentInParent<HUD>();
		hud.coinsValueRoller.Value += coinsEarned;
		hud.coinsValueRoller.GetComponent<SyncInventoryAmount>().autoUpdate = true;
	}

	/// <summary>
	/// Mutes game audio while the ad plays; the dismiss and fail handlers turn it back on.
	/// </summary>
	void AdSupport_AdDidShow(string placement, string network, string eventName) {
		AudioManager.Instance.AudioOn = false;
	}

	void AdSupport_onAdDidDismiss(string placement, string network, string eventName) {
		AdSupport.onAdDidShow -= AdSupport_AdDidShow;
		AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
		AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
		AudioManager.Instance.AudioOn = true;

		// Builds the event through a writer into newWatchEvent. Each property name must be
		// followed by one value, and the values for max_level and current_level are written by
		// GameMetrics.
		var newWatchEvent = new Newtonsoft.Json.Linq.JObject();
		var eventData = new Newtonsoft.Json.Linq.JTokenWriter(newWatchEvent);
		eventData.WritePropertyName("placement_name");
		eventData.WriteValue(placement);
		eventData.WritePropertyName("network_name");
		eventData.WriteValue(network);
		eventData.WritePropertyName("reward_gold");
		eventData.WriteValue(coinsEarned);
		//highest level unlock
		eventData.WritePropertyName("max_level");
		GameMetrics.Instance.getHighestLevelUnlocked(eventData);
		//current level
		eventData.WritePropertyName("current_level");
		GameMetrics.Instance.getCurrentLevel(eventData, Manager.Instance.levelData);
		eventData.WritePropertyName("level_hash");
		eventData.WriteValue(Manager.Instance.levelHash);
		GameMetrics.Instance.LogEvent("ad_dismiss", newWatchEvent);
		// Coins are doubled only after the ad has been dismissed.
		PostAdd();
	}

	void AdSupport_onAdDidFail(string placement, string network, string eventName) {
		var newWatchEvent = new Newtonsoft.Json.Linq.JObject();
		var eventData = new Newtonsoft.Json.Linq.JTokenWriter(newWatchEvent);
		eventData.WritePropertyName("placement_name");
		// A null placement or network name is written as an empty string.
		eventData.WriteValue(placement == null ? string.Empty : placement);
		eventData.WritePropertyName("network_name");
		eventData.WriteValue(network == null ? string.Empty : network);
		eventData.WritePropertyName("reward_gold");
		eventData.WriteValue(coinsEarned);
		//highest level unlock
		eventData.WritePropertyName("max_level");
		GameMetrics.Instance.getHighestLevelUnlocked(eventData);
		//current level
		eventData.WritePropertyName("current_level");
		GameMetrics.Instance.getCurrentLevel(eventData, Manager.Instance.levelData);
		eventData.WritePropertyName("level_hash");
		eventData.WriteValue(Manager.Instance.levelHash);
		GameMetrics.Instance.LogEvent("ad_fail", newWatchEvent);

		AdSupport.onAdDidShow -= AdSupport_AdDidShow;
		AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
		AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
		AudioManager.Instance.AudioOn = true;
		// Hides the offer and shows the fail popup; no doubling happens on this path.
		GetComponent<Animator>().SetBool("Ads Panel", false);
		Instantiate(watchAdFailPopupPrefab, transform, false);
	}
	
	public void FacebookShare() {
		GetComponent<Animator>().SetBool("Facebook", false);
		// Chapter and level indices are shifted by one for the post.
		FacebookManager.Instance.PostHighScore(Chapter.CurrentChapter.GetChapterIndex()+1, levelDataObject.GetLevelIndex()+1, highscore, totalStars);
	}
}
