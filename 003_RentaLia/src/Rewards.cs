/*
 * Lays out reward tiles left to right as children of this strip and animates them in. Each Add
 * call instantiates a prefab at the running x position, and AddWidth then measures the last child
 * to move that position on; Update resizes the strip to the measured width every frame. Coin tiles
 * and the plus signs between them are tracked in coinsRewards. RewardsIn reveals the children one
 * at a time, slides the coin entries onto the first coin and swaps them for a single total tile
 * stored in coinNode. SplitCoins and ShowDoubler read coinNode, so they must run after RewardsIn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rewards : MonoBehaviour
{
	public GameObject rewardPrefab;
	public GameObject plusPrefab;
	public GameObject coinDoubler;
	public AudioClip rewardSound;

	public Sprite blockSprite;

	[SpriteSheetRef]
	public Sprite[] starSprites;
	public Sprite destructionSprite;
	public Sprite coinSprite;

	[SpriteSheetRef]
	public Sprite testing;

	public float divide;
	public float spacing;
	public float collapseTime;
	public float splitTime;

	public RectTransform energyNode;
	public RectTransform coinNode;

	public GameObject mergeEffect;
	public AudioClip mergeSound;

	/// <summary>
	/// position is where the next child's left side goes; width is the right edge of the last
	/// child, as found by SetWidth.
	/// </summary>
	float position;
	float width;

	public List<RectTransform> coinsRewards = new List<RectTransform>();

	int totalCoins;

	public Reward AddEnergy(int energyEarned, int totalStars)
	{
		// totalStars indexes starSprites directly, so it must be below the array length.
		Reward reward = AddReward(starSprites[totalStars], CurrencyBase.GetCurrency(Energy.GetRef()).icon, energyEarned);
		reward.backing.SetSprite(reward.energyBacking);
		energyNode = reward.RectTransform();
		// AddReward has already moved position to width plus spacing; this adds a further divide
		// plus spacing before the next reward.
		position += divide + spacing;
		return reward;
	}

	public Reward AddBreakBox(BreakBoxCurrency boxEarned)
	{ 
		Reward reward = AddReward(boxEarned.rarity.hudIconLg, CurrencyBase.GetCurrency(Energy.GetRef()).icon, 1);
		reward.backing.SetSprite(reward.breakBoxBacking);
		reward.AmountObj.gameObject.SetActive(false);
		reward.currencyIcon.gameObject.SetActive(false);
		reward.icon.RectTransform().sizeDelta *= 0.35f;
		reward.SetBreakBoxIconPosition();


		position += divide + spacing;
		return reward;
	}

	public Reward AddCoins(int coins, Sprite icon)
	{
		totalCoins += coins;
		// The plus is added before the coin, so it sits between the previous coin and this one;
		// the first coin gets none because the list is still empty.
		AddPlus();
		Reward reward = AddReward(icon, CurrencyBase.GetCurrency(Coins.GetRef()).icon, coins);
		coinsRewards.Add(reward.RectTransform());
		return reward;
	}

	void AddPlus()
	{
		if(coinsRewards.Count > 0)
		{
			GameObject plus = Instantiate(plusPrefab, transform, false);
			// Offsets by half the child's width, e.g. position 100 and width 40 give x = 120.
			plus.RectTransform().anchoredPosition = Vector3.right * (position + plus.RectTransform().rect.width / 2);
			plus.GetComponent<Animator>().speed = 0; //start hidden
			coinsRewards.Add(plus.RectTransform());

			AddWidth();
		}
	}

	Reward AddReward(Sprite icon, Sprite currencyIcon, int amount)
	{
		GameObject obj = Instantiate(rewardPrefab, transform, false);
		Reward reward = obj.GetComponent<Reward>();
		reward.RectTransform().anchoredPosition = Vector3.right * (position + reward.RectTransform().rect.width / 2);
		reward.icon.SetSprite(icon);
		reward.currencyIcon.SetSprite(currencyIcon);
		reward.amount.Value = amount;
		reward.GetComponent<Animator>().speed = 0; //start hidden
		AddWidth();

		return reward;
	}

	void AddWidth()
	{
		SetWidth();
		position = width + spacing;

		Debug.Log("ADD WIDTH: " + width + " " + spacing);
	}

	void SetWidth()
	{
		width = 0;
		if(transform.childCount > 0)
		{
			// Only the last child is measured, so any later child, such as the merge effect or a
			// split copy, also sets the width.
			RectTransform child = (RectTransform)transform.GetChild(transform.childCount - 1);
			width = child.anchoredPosition.x + (child.rect.width / 2);
		}
	}

	void Update()
	{
		this.RectTransform().sizeDelta = new Vector2(width, this.RectTransform().rect.height);
	}

	public IEnumerator RewardsIn()
	{
		foreach(Transform child in transform)
		{
			Animator anim = child.GetComponent<Animator>();
			anim.speed = 1;
			if(child.GetComponent<Reward>() != null)
				AudioManager.Instance.PlaySound(rewardSound);
			// Waits half of the child's current clip before starting the next one, so the reveals
			// overlap; real time ignores timeScale.
			yield return new WaitForSecondsRealtime(anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 2f);
		}
		yield return new WaitForSecondsRealtime(0.5f);

		//collapse coins
		float coinPos = 0;
		float collapseTimer = 0;
		// The slide runs only with two or more entries, but a single coin still gets the merge
		// sound and the total tile.
		if(coinsRewards.Count > 1)
		{
			coinPos = coinsRewards[0].anchoredPosition.x;
			collapseTimer = collapseTime;
		}

		if(coinsRewards.Count > 0)
			AudioManager.Instance.PlaySound(mergeSound);

		Vector2 pos = Vector2.zero;
		while(collapseTimer > 0)
		{
			float tPreTime = collapseTimer / collapseTime;

			collapseTimer -= Time.unscaledDeltaTime;
			if(collapseTimer <= 0)
				collapseTimer = 0;

			float t = collapseTimer / collapseTime;

			foreach(RectTransform rectTransform in coinsRewards)
			{
				pos = rectTransform.RectTransform().anchoredPosition;
				float diff = pos.x - coinPos;
				// Dividing by the previous fraction recovers each entry's starting offset, which
				// is then scaled by the new fraction. With collapseTime 1, an offset of 200 goes
				// to 180 at t = 0.9, then 180 / 0.9 × 0.8 = 160.
				float tDiff = diff / tPreTime;
				pos.x = coinPos + (tDiff * t);
				pos.y = 0;
				rectTransform.RectTransform().anchoredPosition = pos;
			}

			SetWidth();
			yield return null;
		}

		if(coinsRewards.Count > 0)
		{
			GameObject effect = Instantiate(mergeEffect, transform, false);
			effect.transform.localPosition = coinsRewards[0].localPosition + (Vector3.back * 50f);
			effect.SetAllLayers(transform.gameObject.layer);
	
			yield return new WaitForSecondsRealtime(0.5f);

			//create coin ref
			GameObject obj = Instantiate(rewardPrefab, transform, false);
			Reward reward = obj.GetComponent<Reward>();
			reward.RectTransform().anchoredPosition = coinsRewards[0].anchoredPosition;
			reward.icon.SetSprite(coinSprite);
			reward.icon.scale = 0.8f;
			reward.icon.AdjustImage();
			reward.currencyIcon.SetSprite(CurrencyBase.GetCurrency(Coins.GetRef()).icon);
			// The tile shows the sum of every AddCoins amount.
			reward.amount.DisplayValue = totalCoins;
			reward.GetComponent<Animator>().enabled = false;
			coinNode = reward.RectTransform();


			//kill all other nodes
			foreach(RectTransform rectTransform in coinsRewards)
			{
				Destroy(rectTransform.gameObject);
			}

			yield return new WaitForSecondsRealtime(0.5f);
		}

		SetWidth();
	}

	public IEnumerator ShowDoubler()
	{
		GameObject obj = Instantiate(coinDoubler, transform, false);
		obj.transform.localPosition = coinNode.localPosition;
		obj.transform.localPosition += Vector3.back * 300f;
		// SetParent keeps the world position, and the doubler leaves this strip, so SetWidth never
		// measures it.
		obj.transform.SetParent(obj.transform.parent.parent.parent);

		// Two frames pass before the Animator's clip info is read.
		yield return null;
		yield return null;

		// Waits the clip length minus one second, and the delayed Destroy removes the object about
		// when the clip ends, e.g. a 3 s clip gives a 2 s wait then 1 s.
		yield return new WaitForSecondsRealtime(obj.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.length - 1f);

		Destroy(obj, 1f);
	}

	public IEnumerator SplitCoins(bool showDoubler)
	{
		//create copy node
		GameObject obj = Instantiate(coinNode.gameObject, transform, false);
		obj.GetComponent<Animator>().enabled = false;
		obj.GetComponent<Reward>().amount.DisplayValue = coinNode.GetComponent<Reward>().amount.Value;
		//move it into position
		if(showDoubler)
			yield return StartCoroutine(ShowDoubler());
	
		// For example, x 50, width 100, spacing 10 and divide 20 give a target of 190.
		float targetPos = obj.RectTransform().anchoredPosition.x + obj.RectTransform().rect.width + spacing + divide + spacing;

		//animate copy node to other position
		float splitTimer = splitTime;
		while(splitTimer > 0)
		{
			splitTimer -= Time.unscaledDeltaTime;
			if(splitTimer <= 0)
				splitTimer = 0;
			Vector2 pos = obj.RectTransform().anchoredPosition;
			float diff = pos.x - targetPos;
			// Each frame multiplies the current gap by the fraction of time left, so it shrinks
			// faster than a linear slide and reaches zero when the timer does.
			pos.x = targetPos + (diff * (splitTimer / splitTime));
			obj.RectTransform().anchoredPosition = pos;
			SetWidth();
			yield return null;
		}

		coinNode = obj.RectTransform();

		//set coinNode as coins node again because the copy moved.
	}
}
