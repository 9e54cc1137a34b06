/*
 * Shows the reward screen after a break box opens. Each reward becomes a face-down card the player
 * taps to flip, and Collect appears once all cards are face up. ShowUiForRewards waits,
 * instantiates the victory menu under the HUD, sets the title and calls AddReward per reward.
 * AddReward clones a hidden template row, fills it through BuildCard and attaches its rarity's
 * particle effect. UIPressCard counts flips from the selected card, and UIButtonCollect raises the
 * static OnCompleted callback and destroys the screen. Update keeps the panel transparent until
 * the content width settles, then shrinks the panel to fit.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One reward card that toggles between its CardHidden back and its CardImage face. It flips with
/// an optional particle burst and a sound; the flip flag guards against flipping twice.
/// </summary>
public class UIBreakBoxRewardCard : MonoBehaviour
{
    // Reference to the item in the inventory, so we can show it
    public GameObject InventoryItem;
    public bool flip;
    public AudioClip flipClip;

    GameObject ParticleEffect;

    public void SetAsHidden(bool hidden)
    {
        // Expects children named exactly CardImage and CardHidden under the card; if either is
        // missing, Find returns null and this line throws.
        transform.Find("CardImage").gameObject.SetActive(!hidden);
        transform.Find("CardHidden").gameObject.SetActive(hidden);
    }

    public void SetFlipParticleEffect(GameObject particlePrefab)
    {
        // The effect is parented to the card, scaled up 20 times, and kept inactive until the flip
        // starts.
        ParticleEffect = Instantiate(particlePrefab, transform);
        ParticleEffect.transform.localScale = Vector3.one*20f;
        ParticleEffect.SetActive(false);
    }

    public void FlipCard()
    {
        // Setting flip before starting the coroutine means repeated taps, or the flip-all path,
        // never start a second animation on the same card.
        if (!flip)
        {
            flip = true;
            StartCoroutine(DoFlipCard());

        }
    }

    IEnumerator DoFlipCard()
    {
        if (ParticleEffect)
        {
            ParticleEffect.SetActive(true);
        }

        // The clip was chosen in BuildCard from the variants for this card's rarity.
        AudioManager.Instance.PlaySound(flipClip, 0f);

        // The card shrinks in X to zero, swaps to its face, then grows back to 1. At speed 15 each
        // half takes about 1/15 of a second of real time, so it also runs while the game is paused.
        float xScale = 1f;
        float speed = 15f;
        bool done = false;
        while (!done)
        {
            // Example: at 60 fps each step removes 0.25, so the shrink takes 4 frames: 0.75, 0.5,
            // 0.25, then 0.
            xScale -= speed*Time.unscaledDeltaTime;
            if (xScale<= 0f)
            {
                xScale = 0f;
                done = true;
            }
            transform.localScale = new Vector3(xScale, 1f, 1f);
            yield return null;
        }

        // The face is swapped in while the card is edge-on at zero width, so the change cannot be
        // seen.
        SetAsHidden(false);

        done = false;
        while (!done)
        {
            xScale += speed * Time.unscaledDeltaTime;
            if (xScale >= 1f)
            {
                xScale = 1f;
                done = true;
            }
            transform.localScale = new Vector3(xScale, 1f, 1f);
            yield return null;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

/// <summary>
/// Reward screen controller, set up through ShowUiForRewards. The inspector lists flipSfx and
/// flipParticles are indexed by rarity enum value, so each needs an entry for every rarity that
/// rewards use.
/// </summary>
public class UIBreakBoxRewards : MonoBehaviour
{
    [System.Serializable]
    public struct AudioClipVariants
    {
        public List<AudioClip> clips;

        /// <summary>
        /// Integer Range excludes its maximum, so any index from 0 to Count-1 can come up; an empty
        /// list makes the index out of range.
        /// </summary>
        public AudioClip pickRandomClip()
        {
            return clips[UnityEngine.Random.Range(0, clips.Count)];
        }
    }

    //inspector config vars
    public RectTransform ScrollContent;
    public RectTransform ScrollContentRow1;
    public TextMeshProUGUI titleText;

    /// <summary>
    /// Indexed by (int)rarity in BuildCard, with one set of variants per rarity.
    /// </summary>
    public List<AudioClipVariants> flipSfx;

    public Sprite SpriteEffectStatPower;
    public Sprite SpriteEffectStatLuck;
    public Sprite SpriteEffectStatPoints;

    public Sprite SpriteCardBGRarityCommon;
    public Sprite SpriteCardBGRarityUncommon;
    public Sprite SpriteCardBGRarityRare;
    public Sprite SpriteCardBGRarityEpic;
    public Sprite SpriteCardBGRarityUnique;

    public Sprite SpriteEnviroBreakBox;
    public Sprite SpriteEnviroCrewCapsule;
    public Sprite SpriteEnviroGoldBlock;
    public Sprite SpriteEnviroGuestCapsule;
    public Sprite SpriteEnviroWindResistance;
    public Sprite SpriteEnviroWindPowerup;
    public Sprite SpriteEnviroBlocksPowerUp;

    public Sprite SpriteCoin;
    public Sprite SpriteEnergy;
    public Sprite SpriteDiamonds;

    [Tooltip("These match the enum ordering for rarity. C, UC, R, E")]
    public GameObject[] flipParticles;

    public GameObject ButtonCollect;

    /// <summary>
    /// Static, so one handler serves every instance. UIButtonCollect invokes it directly, so a
    /// handler has to be assigned before Collect is pressed.
    /// </summary>
    public static System.Action OnCompleted;

    private bool rewardsForBigBreakBox;
    /// <summary>
    /// Picks the localized title term by mode. It writes titleText directly, so it works right
    /// after instantiation, as ShowUiForRewards uses it.
    /// </summary>
    public void setModeType(bool rewardsForBigBreakBox)
    {
        this.rewardsForBigBreakBox = rewardsForBigBreakBox;
        if(!rewardsForBigBreakBox)
        {
            titleText.text = I2.Loc.LocalizationManager.GetTermTranslation("BREAK_BOX_REWARD_WINDOX_TITLE", false);
        }
        else
        {
            titleText.text = I2.Loc.LocalizationManager.GetTermTranslation("BIG_BREAK_BOX_REWARD_WINDOX_TITLE", false);

        }
    }

    //mem:
    private Dictionary<PlayerThrowable.BallType, PlayerThrowable> ballType2DataObj = new Dictionary<PlayerThrowable.BallType, PlayerThrowable>();
    /// <summary>
    /// Every card added through AddReward, in order; its count is the flip target that enables
    /// Collect.
    /// </summary>
    private List<UIBreakBoxRewardCard> rewardCards = new List<UIBreakBoxRewardCard>();
    
    /// <summary>
    /// Once set, Update stops all width fitting for good.
    /// </summary>
    private bool resizedDone;
    /// <summary>
    /// Counts frames in which the panel is still wider than its content; the fit happens on the
    /// third such frame, which gives layout a few frames to settle.
    /// </summary>
    private int resizeCounterHack;
    /// <summary>
    /// Cards flipped one at a time by tapping, compared against rewardCards.Count.
    /// </summary>
    private int numFlipped;
    /// <summary>
    /// Taps on cards that are already face up; the sixth such tap flips all remaining cards at
    /// once.
    /// </summary>
    private int cheapFlipCounter;

    void Awake()
    {
        // Runs in Awake so the ball-type map is filled before AddReward, which ShowUiForRewards
        // calls right after instantiation and before Start.
        GatherInfo();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Hides the Collect button and the template row, and keeps the panel invisible until
        // Update has sized it.
        ButtonCollect.SetActive(false);
        ScrollContentRow1.gameObject.SetActive(false);
        GetComponent<CanvasGroup>().alpha = 0;
    }

    private void OnRectTransformDimensionsChange()
    {

    }

    // Update is called once per frame
    void Update()
    {
        //size our pane to how long the list is
        if (!resizedDone)
        {
            // The content width counts as known once either its sizeDelta or its laid-out rect is
            // wider than 1; until then the panel is simply made visible.
            if (ScrollContent.sizeDelta.x>1f ||
                (ScrollContent.sizeDelta.x <= 1f && ScrollContent.rect.width > 1f))
            {
                // Example: a panel 900 wide around 600 of cards is shrunk to 600 on the third
                // frame this holds. If the content is as wide or wider, the panel is shown at its
                // current size.
                if (GetComponent<RectTransform>().rect.width > ScrollContent.rect.width)
                {
                    resizeCounterHack++;
                    if (resizeCounterHack > 2)
                    {
                        resizedDone = true;
                        GetComponent<CanvasGroup>().alpha = 1;
                        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScrollContent.rect.width);
                    }
                }
                else
                {
                    GetComponent<CanvasGroup>().alpha = 1;
                }
            }
            else
            {
                GetComponent<CanvasGroup>().alpha = 1;
            }
        }
    }

    /// <summary>
    /// Loads every PlayerThrowable asset synchronously and maps its ball type to its data;
    /// BuildCard uses this map for stat boost icons. Assets without the component are skipped, and
    /// Dictionary.Add throws if two assets share a ball type.
    /// </summary>
    private void GatherInfo()
    {
        //Need to map each ball type
        List<UniqueIDRef> ids_playerThrowable = DataManager.Instance.GetIDsByType<PlayerThrowable>();
        foreach (UniqueIDRef throwable in ids_playerThrowable)
        {
            GameObject goBall = DataManager.Instance.LoadObjectSYNC(throwable, false) as GameObject;
            PlayerThrowable ballData = goBall.GetComponent<PlayerThrowable>();
            if (ballData)
            {
                ballType2DataObj.Add(ballData.type, ballData);
            }
        }
    }

    public void AddReward(GameObject rewardObj, int rewardObjCount ,BreakBoxCurrency.RarityTier.Rarity rarity,bool isUnique)
    {
        UnityEngine.Debug.Log("AddReward");

        // Clones the template row into the content while keeping local layout. The clone is
        // activated, since the template itself is hidden.
        GameObject goRewardCard = GameObject.Instantiate(ScrollContentRow1.gameObject, ScrollContent.transform, false);
        goRewardCard.SetActive(true);

        UIBreakBoxRewardCard rewardCardUI = goRewardCard.GetComponent<UIBreakBoxRewardCard>();
        rewardCardUI.InventoryItem = rewardObj;
        // BuildCard also picks the flip sound by rarity, so it must run before the card can flip;
        // the card then starts face down.
        BuildCard(goRewardCard, rewardCardUI.InventoryItem, rewardObjCount, rarity, isUnique);
        rewardCardUI.SetAsHidden(true);

        // Indexed by enum value, so the array must reach every rarity used; a null slot just means
        // the card has no effect.
        if (flipParticles[(int)rarity] != null)
        {
            rewardCardUI.SetFlipParticleEffect(flipParticles[(int)rarity]);
        }
        rewardCards.Add(rewardCardUI);
    }
    
    private void BuildTestContent()
    {
        List<UniqueIDRef> ids_rewards = new List<UniqueIDRef>();
        ids_rewards.AddRange(DataManager.Instance.GetIDsByType<BreakBoxRewardPowerUp>());

        for (int c = 0;c< ids_rewards.Count; c++)
        {
            // Counts cycle 0 to 3 by index, and every card is common.
            AddReward(DataManager.Instance.LoadObjectSYNC(ids_rewards[c], false) as GameObject, c%4,BreakBoxCurrency.RarityTier.Rarity.COMMON, c+1 == 0);
        }
    }

    /// <summary>
    /// Fills a card from the reward's components. It finds the fixed child layout by name, sets the
    /// rarity frame, resets every optional part, then tests component types in order. Coins,
    /// energy, diamonds, stat boosts, additional balls and power-ups return once matched. Timed
    /// items and environment stats fall through, so they can combine with later types.
    /// </summary>
    private void BuildCard(GameObject cardGO, GameObject inventoryItem, int count, BreakBoxCurrency.RarityTier.Rarity rarity, bool isUnique)
    {
        Transform topBoxGO = cardGO.transform.Find("CardImage");
        Transform topCounterGO = topBoxGO.Find("CounterImage");
        Transform topCounterNumberGO = topCounterGO.Find("CounterText");
        Image topImage = topBoxGO.Find("TopImage").GetComponent<Image>();
        Transform topBottomIconGO = topBoxGO.Find("BottomImage");
        Image topBottomIconImage = topBottomIconGO.Find("icon").GetComponent<Image>();
        TextMeshProUGUI topBottomIconNumber = topBottomIconGO.Find("textNum").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI topMiddleText = topBoxGO.Find("MidLowerText").GetComponent<TextMeshProUGUI>();
        Image  centerImage = topBoxGO.Find("CenterImage").GetComponent<Image>();
        TextMeshProUGUI  lowerText = topBoxGO.Find("LowerText").GetComponent<TextMeshProUGUI>();
        Image bottomImage = topBoxGO.GetComponent<Image>();

        //Hooking up card inspecter stuff
        UIBreakBoxRewardCard rewardCard = cardGO.GetComponent<UIBreakBoxRewardCard>();
        rewardCard.flipClip = flipSfx[(int)rarity].pickRandomClip();

        //get rarity frame
        if (isUnique)
        {
            bottomImage.sprite = SpriteCardBGRarityUnique;
        }
        else
        {
            switch (rarity)
            {
                case BreakBoxCurrency.RarityTier.Rarity.COMMON:
                    bottomImage.sprite = SpriteCardBGRarityCommon;
                    break;
                case BreakBoxCurrency.RarityTier.Rarity.UNCOMMON:
                    bottomImage.sprite = SpriteCardBGRarityUncommon;
                    break;
                case BreakBoxCurrency.RarityTier.Rarity.RARE:
                    bottomImage.sprite = SpriteCardBGRarityRare;
                    break;
                case BreakBoxCurrency.RarityTier.Rarity.EPIC:
                    bottomImage.sprite = SpriteCardBGRarityEpic;
                    break;
                default:
                    break;
            }
        }
        //all off
        topImage.gameObject.SetActive(false);
        topBottomIconGO.gameObject.SetActive(false);
        topMiddleText.gameObject.SetActive(false);
        centerImage.gameObject.SetActive(false);
        topCounterGO.gameObject.SetActive(false);
        lowerText.text = string.Empty;
        
        //set defaults
        topBottomIconGO.localPosition = new Vector3(20 -40, -20-37, 0);
        topBottomIconNumber.transform.localPosition = new Vector3(40, 0, 0);

        
        //try coins
        Coins coin = inventoryItem.GetComponent<Coins>();
        // Currency rewards show only the amount and a central sprite, and skip the counter badge
        // below.
        if (coin)
        {
            lowerText.text = count.ToString();

            centerImage.gameObject.SetActive(true);
            centerImage.sprite = SpriteCoin;
            return;
        }

        //energy
        Energy energy = inventoryItem.GetComponent<Energy>();
        if (energy)
        {
            lowerText.text = count.ToString();

            centerImage.gameObject.SetActive(true);
            centerImage.sprite = SpriteEnergy;
            return;
        }

        //diamond
        Diamonds diamond = inventoryItem.GetComponent<Diamonds>();
        if (diamond)
        {
            lowerText.text = count.ToString();

            centerImage.gameObject.SetActive(true);
            centerImage.sprite = SpriteDiamonds;
            return;
        }

        //counter is any amount > 1
        topCounterGO.gameObject.SetActive(count>1);
        if (count > 1)
        {
            topCounterNumberGO.GetComponent<TextMeshProUGUI>().text = count.ToString();
        }

        //timed powerup
        PlayerInventoryTimedItem timedItem = inventoryItem.GetComponent<PlayerInventoryTimedItem>();
        // There is no return here, so a timed item can still match a later type, which may replace
        // this lower text.
        if (timedItem)
        {
            lowerText.text = timedItem.durationInMinutes + " " + I2.Loc.LocalizationManager.GetTermTranslation("MIN");
        }

        //ball stat
        BreakBoxRewardBallStat statBoostItem = inventoryItem.GetComponent<BreakBoxRewardBallStat>();
        if (statBoostItem)
        {
            topImage.gameObject.SetActive(true);

            PlayerThrowable ballData;
            // A ball type missing from the map built in GatherInfo gives an empty top image rather
            // than an error.
            if (ballType2DataObj.TryGetValue(statBoostItem.ballType, out ballData))
            {
                topImage.sprite = ballData.icon;
            }
            else
            {
                topImage.sprite = null;
            }

            topBottomIconGO.gameObject.SetActive(true);
            // Stat boost cards show +1 whatever the count is.
            topBottomIconNumber.text = "+1";

            switch (statBoostItem.effectsStatType)
            {
                case PlayerThrowable.StatType.POWER:
                    topBottomIconImage.sprite = SpriteEffectStatPower;
                    break;
                case PlayerThrowable.StatType.LUCK:
                    topBottomIconImage.sprite = SpriteEffectStatLuck;
                    break;
                case PlayerThrowable.StatType.POINT_BOOST:
                    topBottomIconImage.sprite = SpriteEffectStatPoints;
                    break;
                default:
                    break;
            }
            return;
        }

        //additonal ball
        BreakBoxRewardAdditionalBall additonalBall = inventoryItem.GetComponent<BreakBoxRewardAdditionalBall>();
        if (additonalBall)
        {
            topImage.gameObject.SetActive(true);
            // Loads the ball asset synchronously just to read its icon.
            GameObject ballGo = DataManager.Instance.LoadObjectSYNC(additonalBall.throwableRef, false) as GameObject;
            PlayerThrowable ball = ballGo.GetComponent<PlayerThrowable>();
            topImage.sprite = ball.icon;

            topMiddleText.gameObject.SetActive(true);
            lowerText.text = "+" + additonalBall.amount;
            return;
        }

        //Enviroment stat
        BreakBoxRewardEnviromentStat enviroment = inventoryItem.GetComponent<BreakBoxRewardEnviromentStat>();
        // There is no return at the end of this branch, so a reward that is also a power-up goes
        // on to that branch, which can replace the sprite and texts. A feature not listed in the
        // switch keeps the template sprites.
        if (enviroment)
        {
            topImage.gameObject.SetActive(true);

            topBottomIconGO.gameObject.SetActive(true);
            topBottomIconNumber.text = "+1";
            switch (enviroment.featureType)
            {
                case BreakBoxRewardEnviromentStat.EnviromentFeature.BREAK_BOX:
                    topImage.sprite = SpriteEnviroBreakBox;
                    topBottomIconImage.sprite = SpriteEnviroBlocksPowerUp;
                    break;
                case BreakBoxRewardEnviromentStat.EnviromentFeature.CREW_CAPSULE:
                    topImage.sprite = SpriteEnviroCrewCapsule;
                    topBottomIconImage.sprite = SpriteEnviroBlocksPowerUp;
                    break;
                case BreakBoxRewardEnviromentStat.EnviromentFeature.GOLD_BLOCK:
                    topImage.sprite = SpriteEnviroGoldBlock;
                    topBottomIconImage.sprite = SpriteEnviroBlocksPowerUp;
                    break;
                case BreakBoxRewardEnviromentStat.EnviromentFeature.GUEST_CAPSULE:
                    topImage.sprite = SpriteEnviroGuestCapsule;
                    topBottomIconImage.sprite = SpriteEnviroBlocksPowerUp;
                    break;
                case BreakBoxRewardEnviromentStat.EnviromentFeature.WIND_RESISTANCE:
                    topImage.sprite = SpriteEnviroWindResistance;
                    topBottomIconImage.sprite = SpriteEnviroWindPowerup;
                    break;
            }
            //scaled down due to item size
            topImage.transform.localScale = new Vector3(.7f, .7f, 1);
        }

        //PowerUp Prefab
        BreakBoxRewardPowerUp powerUp = inventoryItem.GetComponent<BreakBoxRewardPowerUp>();
        if (powerUp)
        {
            if (powerUp.CardIcon != null)
            {
                topImage.gameObject.SetActive(true);
                topImage.sprite = powerUp.CardIcon;

                //licensed skins can have an odd offset
                topImage.transform.localPosition += new Vector3(0, powerUp.CardIconOffsetY);
            }
            // An empty term key leaves the matching text hidden or blank, as reset above.
            if (!string.IsNullOrEmpty(powerUp.TextMiddle))
            {
                topMiddleText.gameObject.SetActive(true);
                topMiddleText.text = I2.Loc.LocalizationManager.GetTermTranslation(powerUp.TextMiddle);
            }
            if (!string.IsNullOrEmpty(powerUp.TextLower))
            {
                lowerText.text = I2.Loc.LocalizationManager.GetTermTranslation(powerUp.TextLower, false);
            }
            return;
        }
    }

    /// <summary>
    /// Relies on the event system's selected object being the card that was tapped, so each card
    /// must be selectable; a selected object without a card does nothing.
    /// </summary>
    public void UIPressCard()
    {
        if (EventSystem.current.currentSelectedGameObject)
        {
            UIBreakBoxRewardCard card = EventSystem.current.currentSelectedGameObject.GetComponent<UIBreakBoxRewardCard>();
            if (card)
            {
                if (!card.flip)
                {
                    card.FlipCard();
                    numFlipped++;
                    // Example: with 5 cards, the fifth tap that flips a card enables Collect.
                    if (numFlipped == rewardCards.Count)
                    {
                        ButtonCollect.SetActive(true);
                    }
                }
                else
                {
                    cheapFlipCounter++;
                    // On the sixth tap on a card already face up, every card is flipped; FlipCard
                    // skips the cards already turned.
                    if (cheapFlipCounter == 6)
                    {
                        foreach (UIBreakBoxRewardCard c in rewardCards)
                        {
                            c.FlipCard();
                        }
                        ButtonCollect.SetActive(true);
                    }
                }
            }
        }
    }

    public void UIButtonCollect()
    {
        // The static callback runs before the screen goes away; Destroy takes effect at the end of
        // the frame.
        OnCompleted();
        Destroy(gameObject);
    }

    /// <summary>
    /// A coroutine, so the caller must start it on some MonoBehaviour. The realtime wait elapses
    /// even when timeScale is 0. It uses the first DataGameModeBreakBox id found, and its
    /// VictoryHUDMenu prefab must carry UIBreakBoxRewards.
    /// </summary>
    public static IEnumerator ShowUiForRewards(bool bigBreakBoxReward,List<BreakBoxRewardsConfig.Reward> obtainedBreakBoxRewards, float delay = 1)
    {
        yield return new WaitForSecondsRealtime(delay);

        List<UniqueIDRef> datatId = DataManager.Instance.GetIDsByType<DataGameModeBreakBox>();
        DataGameModeBreakBox dataGameMode = DataManager.Instance.LoadObjectSYNC<DataGameModeBreakBox>(datatId[0]);

        GameObject victoryMenu = DataManager.Instance.LoadObjectSYNC(dataGameMode.VictoryHUDMenu, false) as GameObject;
        GameObject go = Instantiate(victoryMenu, Manager.Instance.hud.transform, false);
        go.transform.localPosition = Vector3.zero;
        UIBreakBoxRewards uiRewards = go.GetComponent<UIBreakBoxRewards>();
        uiRewards.setModeType(bigBreakBoxReward);

        // Each reward asset is loaded synchronously and becomes one card, in list order; an empty
        // list gives a screen with no cards.
        foreach (BreakBoxRewardsConfig.Reward r in obtainedBreakBoxRewards)
        {
            uiRewards.AddReward(
                DataManager.Instance.LoadObjectSYNC(r.inventoryItemRef, false) as GameObject, 
                r.numberToReward,
                r.rarityId,
                r.unique);
        }
    }
}
