using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DestructibleStructure;
using LevelSerializer;
using Random = UnityEngine.Random;

/// <summary>
/// The level controller, one per level. Start builds the level (game mode, saved board, towers,
/// special blocks, the chapter's music, wind), waits while IsWarmingUp for the bodies to settle,
/// then starts the goal, fills the crew and raises onLevelStart. Then it runs the shot loop: the next crew member waits
/// in the sling, a drag on the SlingDragArea pulls it back and the release throws it, or cancels
/// the shot when released over the HUD's cancel area.
/// </summary>
public class Manager : MonoBehaviour
{
	public static Manager Instance;

	/// <summary>
	/// Raised once the level has settled and its goal and crew are set.
	/// </summary>
	public static event Action onLevelStart;

	public HUD hud;
	public Sling sling;
	public LevelData levelData;
	public ExplosionSpawner explosionSpawn;
	public PhysicsEffectManager physEffectMan;
	public ScoreArea scoreArea;
	public LevelStats levelStats;

	/// <summary>
	/// Where balls are thrown from; without it, slingDepth in front of the camera.
	/// </summary>
	public Transform launchPoint;
	/// <summary>
	/// Distance from the camera of the sling's pouch.
	/// </summary>
	public float slingDepth = 2f;
	/// <summary>
	/// Longest pull that counts, as a fraction of the screen height; it throws at maxLaunchSpeed.
	/// </summary>
	public float maxPull = 0.25f;
	public float maxLaunchSpeed = 30f;
	/// <summary>
	/// How far a full sideways or upward pull turns the throw from straight ahead (1 = 45°).
	/// </summary>
	public float aimSpread = 0.5f;
	public float launchLift = 0.2f;
	public float reloadDelay = 1f;

	[HideInInspector] public GameLevelMode gameMode;
	[HideInInspector] public string levelHash;
	[HideInInspector] public List<Rigidbody> makeKinematicAfterLoad = new List<Rigidbody>();
	[HideInInspector] public List<Rigidbody> makeNonKinematicAfterLoad = new List<Rigidbody>();
	[HideInInspector] public bool allowRestarts = true;
	/// <summary>
	/// Set when an extra squad joined the crew; the refill popup then offers no ad.
	/// </summary>
	[HideInInspector] public bool hasSquadAssistFlag;
	[HideInInspector] public bool IsWarmingUp = true;
	[HideInInspector] public Vector3 FinalWindVector;

	/// <summary>
	/// The thrown ball and the crew left after it.
	/// </summary>
	public event Action<PlayerBall, int> onBallFired;

	static readonly DestructibleTowerBlock.GridPos[] neighbours =
	{
		new DestructibleTowerBlock.GridPos(1, 0, 0), new DestructibleTowerBlock.GridPos(-1, 0, 0),
		new DestructibleTowerBlock.GridPos(0, 1, 0), new DestructibleTowerBlock.GridPos(0, -1, 0),
		new DestructibleTowerBlock.GridPos(0, 0, 1), new DestructibleTowerBlock.GridPos(0, 0, -1)
	};

	bool throwingAllowed;
	bool paused;
	bool aiming;
	bool levelEndSent;
	Vector2 pressPosition;
	Vector2 pull;
	PlayerThrowable lastThrown;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (SavedLevelStates.Instance)
		{
			SavedLevelStates.Instance.loadedSaveId = null;
		}
	}

	IEnumerator Start()
	{
		if (!hud) hud = FindObjectOfType<HUD>();
		if (!sling) sling = FindObjectOfType<Sling>();
		if (!levelData) levelData = FindObjectOfType<LevelData>();
		if (!explosionSpawn) explosionSpawn = FindObjectOfType<ExplosionSpawner>();
		if (!physEffectMan) physEffectMan = FindObjectOfType<PhysicsEffectManager>();
		if (!scoreArea) scoreArea = FindObjectOfType<ScoreArea>();
		if (!levelStats) levelStats = gameObject.AddComponent<LevelStats>();

		// LevelData.Start resolves the level's data object first.
		yield return null;
		LevelDataObject level = levelData.levelDataObject;
		levelHash = GameMetrics.Instance.computeLevelHash(levelData);

		// A mode placed in the level scene keeps its settings; otherwise the level's mode data
		// makes one, and no mode data means clean slate.
		DataGameMode modeData = level.GameMode ? DataManager.Instance.LoadObjectSYNC<DataGameMode>(level.GameMode) : null;
		gameMode = FindObjectOfType<GameLevelMode>();
		if (!gameMode)
		{
			gameMode = modeData && modeData.gameModePrefab ? Instantiate(modeData.gameModePrefab) : gameObject.AddComponent<GameLevelModeCleanSlate>();
		}
		allowRestarts = !(gameMode is GameLevelModeBreakBox || gameMode is GameLevelModeBigBreakBox);

		SavedLevelStates.AdditionalSaveData saveData = null;
		string saveId = modeData ? modeData.GetLevelIdToLoad() : null;
		if (!string.IsNullOrEmpty(saveId))
		{
			SavedLevelStates states = SavedLevelStates.Instance;
			states.loadedSaveId = saveId;
			if (states.HasSaveForLevelID(saveId))
			{
				// The saved board replaces the scene's own.
				foreach (DestructibleTower tower in FindObjectsOfType<DestructibleTower>()) DestroyImmediate(tower.gameObject);
				foreach (LooseBlock block in FindObjectsOfType<LooseBlock>()) DestroyImmediate(block.gameObject);
				saveData = states.LoadLevel(saveId);
			}
		}

		List<DestructibleTower> towers = new List<DestructibleTower>(FindObjectsOfType<DestructibleTower>());
		foreach (DestructibleTower tower in towers)
		{
			// Restored towers were configured when they were rebuilt.
			Rigidbody body = tower.GetComponent<Rigidbody>();
			if (!makeKinematicAfterLoad.Contains(body) && !makeNonKinematicAfterLoad.Contains(body))
			{
				tower.SetConfig(tower.structuredimensions, tower.towerStressModifier, tower.towerStabilityModifier, !body.isKinematic);
			}
			tower.Init(false);
		}
		PlaceSpecialBlocks(level, towers);

		// Eviction robots start kinematic and are let go with the rest.
		foreach (GameLevelEvictionCharacter character in FindObjectsOfType<GameLevelEvictionCharacter>())
		{
			makeNonKinematicAfterLoad.Add(character.GetComponent<Rigidbody>());
		}

		if (Chapter.CurrentChapter && Chapter.CurrentChapter.backgroundMusic) AudioManager.Instance.PlayMusic(Chapter.CurrentChapter.backgroundMusic);
		ChapterTheme theme = Chapter.CurrentChapter ? Chapter.CurrentChapter.chapterTheme : null;
		if (!levelData.windTemplate && theme && theme.WindGfxMapping.Count > 0)
		{
			ChapterTheme.WindGfx wind = theme.WindGfxMapping[Random.Range(0, theme.WindGfxMapping.Count)];
			levelData.windTemplate = wind.windTemplate;
			if (wind.windPrefab) Instantiate(wind.windPrefab);
		}
		ResetWind();
		hud.ShowWind(levelData.windTemplate != null);
		if (levelData.ShouldPresentWind) hud.ReadyWindPresent();

		DestructibleTower.TowersAreSettled = false;
		if (levelData.overrideTicksToSettle)
		{
			for (int i = 0; i < levelData.ticksToSettle; i++) yield return new WaitForFixedUpdate();
		}
		else
		{
			yield return StartCoroutine(RigidBodyManager.Instance.WaitUntilBodiesStill());
		}
		while (!DestructibleTower.TowersAreSettled && towers.Exists(t => t && !t.isPlatform)) yield return null;
		foreach (Rigidbody body in makeKinematicAfterLoad) if (body) body.isKinematic = true;
		foreach (Rigidbody body in makeNonKinematicAfterLoad) if (body) body.isKinematic = false;
		IsWarmingUp = false;

		gameMode.Begin(levelData, saveData, modeData, true);
		FillCrew(level);

		if (level.tutorialObjectsRef != null)
		{
			foreach (UniqueIDRef tutorialRef in level.tutorialObjectsRef)
			{
				DataManager.Instance.LoadObjectSYNC<InGameTutorial>(tutorialRef).Init();
			}
		}
		DragHelperOverlay overlay = FindObjectOfType<DragHelperOverlay>();
		if (overlay) overlay.Init(level.forceDragOverlay);

		hud.ShowHUD(true);
		throwingAllowed = true;
		if (onLevelStart != null) onLevelStart();
		LoadSling();
	}

	/// <summary>
	/// Special blocks go on blocks with an open face: any of them when the material allows it,
	/// and the random extras also on materials that only allow random ones.
	/// </summary>
	void PlaceSpecialBlocks(LevelDataObject level, List<DestructibleTower> towers)
	{
		List<DestructibleTowerBlock> visible = new List<DestructibleTowerBlock>();
		List<DestructibleTowerBlock> randomVisible = new List<DestructibleTowerBlock>();
		foreach (DestructibleTower tower in towers)
		{
			for (int i = 0; !tower.isPlatform && i < tower.blockListCount; i++)
			{
				DestructibleTowerBlock block = tower.blockList[i];
				BlockMaterialType.SpecialGenerationType rule = block.blockMat.materialObject.SpecialBlockRules;
				if (rule == BlockMaterialType.SpecialGenerationType.NONE || block.blockMat.isSpelcialBlock() || !HasOpenFace(tower, block)) continue;
				randomVisible.Add(block);
				if (rule == BlockMaterialType.SpecialGenerationType.ANY) visible.Add(block);
			}
		}
		level.SetSpecialBlocks(levelData, PlayerInventory.Instance.FindItemsByType<PlayerBlock>(), visible, randomVisible);
	}

	static bool HasOpenFace(DestructibleTower tower, DestructibleTowerBlock block)
	{
		foreach (DestructibleTowerBlock.GridPos offset in neighbours)
		{
			if (tower.gridIndex2BlockIndex[tower.GridPos2GridIndex(block.gridPos + offset)] == -1) return true;
		}
		return false;
	}

	/// <summary>
	/// The mode's starting crew, plus the next extra squad when the mode takes one.
	/// </summary>
	void FillCrew(LevelDataObject level)
	{
		List<PlayerThrowable> crew = PlayerThrowable.GetThrowables(gameMode.GetStartingBalls());
		if (gameMode.usesBonusSquadBalls())
		{
			BreakBoxRewardAdditionalBall squad = BreakBoxRewardAdditionalBall.GetSortedList().Find(s => PlayerInventory.Instance.GetItemAmount(s.gameObject) > 0);
			if (squad)
			{
				PlayerThrowable member = PlayerThrowable.GetThrowable(squad.throwableRef);
				for (int i = 0; i < squad.amount; i++) crew.Add(member);
				PlayerInventory.Instance.RemoveItem(squad.gameObject, 1);
				hasSquadAssistFlag = true;
			}
		}
		hud.crewSelect.SetCrew(crew, level.GetEndlessBalls());
	}

	void LoadSling()
	{
		if (hud.crewSelect.RemainingCrew() > 0 && sling.getState() == Sling.SlingState.STATE_INACTIVE)
		{
			sling.setState(Sling.SlingState.STATE_READY);
		}
	}

	IEnumerator Reload()
	{
		yield return new WaitForSeconds(reloadDelay);
		LoadSling();
	}

	public bool isShootingAllowed()
	{
		return throwingAllowed && !IsWarmingUp && !paused && !gameMode.GetGameGoalProgress().GameOver
			&& sling.getState() != Sling.SlingState.STATE_INACTIVE && hud.crewSelect.RemainingCrew() > 0;
	}

	/// <summary>
	/// True while a crew member is being pulled back in the sling.
	/// </summary>
	public bool isBallLoadedInSling()
	{
		return aiming;
	}

	public void BeginAim(Vector2 press, Vector2 position)
	{
		if (!isShootingAllowed()) return;
		aiming = true;
		pressPosition = press;
		sling.setState(Sling.SlingState.STATE_AIMING);
		Aim(position);
	}

	/// <summary>
	/// The pull is the pointer's way back from where it was pressed, as a share of the screen
	/// height, clamped to maxPull; the sling's pouch follows the pointer within that.
	/// </summary>
	public void Aim(Vector2 position)
	{
		if (!aiming) return;
		pull = Vector2.ClampMagnitude((pressPosition - position) / Screen.height, maxPull);
		Vector3 pouch = Camera.main.ScreenPointToRay(pressPosition - pull * Screen.height).GetPoint(slingDepth);
		sling.UpdateSlingMesh(pull / maxPull, slingDepth, pouch);
		hud.cancelArea.Track(position);
	}

	public void ReleaseAim(Vector2 position)
	{
		if (!aiming) return;
		Aim(position);
		if (hud.CancelShot())
		{
			CancelShooting();
		}
		else
		{
			aiming = false;
			hud.cancelArea.Clear();
			Fire();
		}
	}

	/// <summary>
	/// Drops the shot being aimed, if any; the crew member stays in the sling.
	/// </summary>
	public void CancelShooting()
	{
		if (!aiming) return;
		aiming = false;
		hud.cancelArea.Clear();
		sling.setState(Sling.SlingState.STATE_READY);
	}

	/// <summary>
	/// Throws the current crew member away from the pull: straight ahead for a pull straight
	/// down, at maxLaunchSpeed for a full pull.
	/// </summary>
	void Fire()
	{
		PlayerThrowable throwable = hud.crewSelect.GetCurrentCrew();
		hud.crewSelect.UseCrew();
		lastThrown = throwable;
		sling.setState(Sling.SlingState.STATE_INACTIVE);

		Transform cam = Camera.main.transform;
		Vector2 aim = pull / maxPull;
		Vector3 direction = (cam.forward + cam.right * (aim.x * aimSpread) + cam.up * (aim.y * aimSpread + launchLift)).normalized;
		Vector3 origin = launchPoint ? launchPoint.position : cam.position + cam.forward * slingDepth;
		PlayerBall ball = Instantiate(throwable.playerballPrefab, origin, Quaternion.LookRotation(direction));
		ball.Init(throwable, true);
		ball.setBallFired(true);
		ball.GetComponent<Rigidbody>().velocity = direction * (aim.magnitude * maxLaunchSpeed);

		levelStats.startShot(throwable.type, gameMode.GetGameGoalProgress().GetTotalScore());
		StartCoroutine(BallFired(ball, hud.crewSelect.RemainingCrew()));
		StartCoroutine(Reload());
	}

	/// <summary>
	/// The ball's own scripts (a cluster ball) subscribe in Start, so they hear of the throw a frame later.
	/// </summary>
	IEnumerator BallFired(PlayerBall ball, int crewLeft)
	{
		yield return null;
		if (onBallFired != null) onBallFired(ball, crewLeft);
	}

	public void AllowThrowing(bool allow)
	{
		throwingAllowed = allow;
		if (!allow) CancelShooting();
	}

	public void PauseTime(bool pause)
	{
		paused = pause;
		Time.timeScale = pause ? 0f : 1f;
	}

	/// <summary>
	/// A new crew member from a capsule joins the queue at once; its unlock plays as a popup.
	/// </summary>
	public void CrewCapsuleDestroyed(PlayerThrowable.BallType type, bool isGuest, bool luckyFind)
	{
		List<PlayerThrowable> candidates = PlayerInventory.Instance.FindItemsByType<PlayerThrowable>();
		candidates.AddRange(DataManager.Instance.LoadObjectsSYNC<PlayerThrowable>(DataManager.Instance.GetIDsByType<PlayerThrowable>()));
		PlayerThrowable throwable = candidates.Find(t => t.type == type && t.isGuestBall == isGuest);

		levelStats.crewCollected(isGuest);
		hud.crewSelect.AddCrew(throwable);
		hud.UnlockCrew(throwable, null, luckyFind);
		LoadSling();
	}

	public void GoldBlockDestroyed()
	{
		levelStats.goldBlockCollected();
	}

	/// <summary>
	/// Bought more shots: the mode's starting crew again, and play goes on.
	/// </summary>
	public void ReloadShots()
	{
		hud.crewSelect.SetCrew(PlayerThrowable.GetThrowables(gameMode.GetStartingBalls()), levelData.levelDataObject.GetEndlessBalls());
		ContinueLevel();
	}

	/// <summary>
	/// Watched an ad: the last thrown crew member once more.
	/// </summary>
	public void JustOneMore()
	{
		hud.crewSelect.AddCrew(lastThrown);
		ContinueLevel();
	}

	void ContinueLevel()
	{
		gameMode.GetGameGoalProgress().GameOver = false;
		hud.ShowHUD(true);
		hud.ShowStoreButtons(false);
		LoadSling();
	}

	/// <summary>
	/// Called by the win screen with the energy it awarded: the chapter's next level opens.
	/// </summary>
	public void Victory(int energy)
	{
		levelStats.setEnergyEarned(energy);
		LevelDataObject next = levelData.levelDataObject.GetNextLevel();
		if (next != null && !PlayerInventory.Instance.HasItem(next))
		{
			PlayerInventory.Instance.AddItem(next.gameObject, 1);
		}
		SendLevelEnd();
	}

	public void RestartGame()
	{
		LeaveLevel();
		SceneLoader.Instance.LoadLevel(levelData.levelDataObject);
	}

	public void NextLevel(LevelDataObject next)
	{
		LeaveLevel();
		SceneLoader.Instance.LoadLevel(next);
	}

	/// <summary>
	/// Back to the menus; loadLastMenu reopens the menu the level was started from.
	/// </summary>
	public void QuitGame(bool loadLastMenu)
	{
		MenuManager.loadLastMenuOnStart = loadLastMenu;
		BackToMainMenu();
	}

	/// <summary>
	/// Back to the menus as MenuManager's starting settings say.
	/// </summary>
	public void BackToMainMenu()
	{
		LeaveLevel();
		SceneLoader.Instance.LoadScenes(new UniqueIDRef[] { SceneLoader.Instance.menusScene });
	}

	/// <summary>
	/// Reports how the level ended and saves, which also keeps a saved board up to date.
	/// </summary>
	void LeaveLevel()
	{
		PauseTime(false);
		SendLevelEnd();
		PlayerInventory.Instance.SaveInventory();
	}

	void SendLevelEnd()
	{
		if (levelEndSent || !gameMode || gameMode.GetGameGoalProgress() == null) return;
		levelEndSent = true;
		GoalProgress progress = gameMode.GetGameGoalProgress();
		string eventName = progress.playerWon ? "level_complete" : progress.GameOver ? "level_failed" : "level_quit";
		levelStats.sendLevelMetrics(eventName, levelData, gameMode, hud.crewSelect.GetRemainingCrew(), FinalWindVector);
	}

	/// <summary>
	/// Rolls a new wind from the level's wind template; no template means no wind. The player's
	/// wind resistance weakens it, scaled as a crew member's wind stat is.
	/// </summary>
	public void ResetWind()
	{
		WindTemplate template = levelData.windTemplate;
		FinalWindVector = template ? levelData.WindDataPerLevel.GetRandomWind(template.windDefinition) : Vector3.zero;
		WindResistance resistance = PlayerInventory.Instance.FindItemDataByType<WindResistance>();
		if (resistance)
		{
			UpgradesData data = resistance.upgradesData;
			FinalWindVector *= Mathf.Clamp01(1f - (data.ballWindResistanceMin + (data.ballWindResistanceMax - data.ballWindResistanceMin) * (resistance.GetResistance(true) / (float)data.upgradeMax)));
		}
		if (template) hud.windIndicator.Init(FinalWindVector, template.windDefinition.DisplayLabel);
	}

	public void CheatExplodeLevel()
	{
		foreach (DestructibleTower tower in FindObjectsOfType<DestructibleTower>())
		{
			if (!tower.isPlatform) tower.BreakAll();
		}
	}

	/// <summary>
	/// Depth-first search of parent's descendants for the first one with this name.
	/// </summary>
	public static Transform FindChildWithName(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			Transform found = child.name == name ? child : FindChildWithName(child, name);
			if (found) return found;
		}
		return null;
	}
}
