/*
 * Builds the failure popup for the big break box level mode. Start reads the break box data from
 * the player's inventory and expects the current game mode to be the big break box mode. It fills
 * in the ball icons, the days left and a free or priced squad refill, then adds a goal widget
 * showing target against reached percentage. A successful refill purchase reloads shots; a failed
 * one swaps the popup over to the diamond store.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BigBreakBoxFailPopup : PopupContent {

	public PercentGoal goalPrefab;
	public Sprite breakBoxIcon;

	public UniqueIDRef BigBreakBoxDataRef;
	public UniqueIDRef storePopupRef;

	public TextMeshProUGUI TextObjForPrice;
	public TextMeshProUGUI TextDaysLeft;

	public Image ballIcon1;
	public Image ballIcon2;

	public Transform goalPos;
	public Transform boxImagePos;

	public GameObject freeTextObj;
	public GameObject priceTextObj;

	private BigBreakBoxData breakBoxData;

	private PercentGoal goal;

	public override void Start () {
		base.Start();
		ItemDescription item = PlayerInventory.Instance.FindItem(BigBreakBoxDataRef);
		breakBoxData = item.ItemType.GetComponent<BigBreakBoxData>();

		GameLevelModeBigBreakBox gameMode = Manager.Instance.gameMode as GameLevelModeBigBreakBox;

		ballIcon1.sprite = gameMode.GetBallUsedForLevel().icon;
		ballIcon2.sprite = gameMode.GetBallUsedForLevel().icon;


		//Update Texts
		TextDaysLeft.text = TextDaysLeft.text.Replace("{0}", breakBoxData.TimeLeft.Days.ToString());

		// A free refill shows the free label and hides the price.
		if (breakBoxData.HasFreeRefill()) {
			freeTextObj.SetActive(true);
			priceTextObj.SetActive(false);
		}
		else{
			freeTextObj.SetActive(false);
			priceTextObj.SetActive(true);
			TextObjForPrice.text = breakBoxData.GetCurrentSquadRefillPrice().ToString();
		}

		goal = Instantiate(goalPrefab, goalPos);
		RectTransform goalRect = goal.GetComponent<RectTransform>();
		goalRect.pivot = new Vector2(0.5f,0.5f);
		goalRect.anchorMax = new Vector2(0.5f,0.5f);
		goalRect.anchorMin = new Vector2(0.5f,0.5f);
		// First sibling draws the goal behind the popup's other children under goalPos.
		goal.transform.SetAsFirstSibling();
		goal.transform.localScale = new Vector3(2,2,1);

		GoalProgress goalProgress = Manager.Instance.gameMode.GetGameGoalProgress();
		GameLevelModeBigBreakBox p = Manager.Instance.gameMode as GameLevelModeBigBreakBox;
		goal.SetGoal((int)p.percentageToWin);
		// Progress is a fraction, so 0.734 becomes 73 after truncation.
		goal.SetAmount((int)(goalProgress.progressTowardGoalPercentage*100));
	}

	private void OnDestroy() {
		Destroy(goal);
	}

	public void PurchaseSquadRefill () {
		Debug.Log("PurchaseSquadRefill");
		bool transactionSuccess = breakBoxData.PurchaseSquadRefill();

		if (transactionSuccess) {	//Start Level, yo!
			Manager.Instance.ReloadShots();
			Manager.Instance.hud.ClosePopup();
		}
		else { //Goto store
			Popup p = GetComponentInParent<Popup>();
			// OnSwitchPopup runs as the callback once the popup switches content.
			p.SwitchPrefab(OnSwitchPopup);
		}
	}

	private void OnSwitchPopup () {
		Popup p = GetComponentInParent<Popup>();
		BuyDiamonds store = p.InitPrefab<BuyDiamonds>(storePopupRef);
		store.gotoStore = true;
		p.popupImage.SetSprite(store.popupImage);
		p.OpenPopup();
	}

	/// <summary>
	/// Declining a refill closes the popup and then quits the level.
	/// </summary>
	public void NoRefillChosen() {
		Debug.Log("NoRefillChosen");
		Manager.Instance.hud.ClosePopup();
		Manager.Instance.QuitGame(true);
	}

	public void SetMainImage (AutoImage img) {
		img.transform.localScale = new Vector3(2,2,0);
		img.SetSprite(breakBoxIcon);
		// Places the image at the world position of boxImagePos.
		img.GetComponent<RectTransform>().position = boxImagePos.GetComponent<RectTransform>().position;
	}
}
