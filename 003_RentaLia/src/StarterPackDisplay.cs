/*
 * Shows a starter pack's coin and diamond amounts and runs a coroutine that, once per real-time
 * second, shows the time left until the stored finish time, stopping at zero.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;

public class StarterPackDisplay : MonoBehaviour 
{
	public TextMeshProUGUI coinsAmount;
	public TextMeshProUGUI diamondsAmount;

	public TextMeshProUGUI timerLabel;

	public Bundle bundle;

	void Start ()
	{
		// Assumes rewards[0] is coins and rewards[1] is diamonds.
		coinsAmount.text = bundle.rewards[0].amount.ToString();
		diamondsAmount.text = bundle.rewards[1].amount.ToString();

		StartCoroutine(TimerUpdate());
	}

	IEnumerator TimerUpdate ()
	{
		while (true)
		{
			DateTime finishTime = new DateTime(PlayerInventory.Instance.FindItemDataByType<GameOptions>().StarterPackAvailableTimeSpan);
			if (finishTime > GlobalTimer.Instance.Now())
			{
				// Now minus finish is negative here, so Negate makes it positive: 1 day and 2
				// hours left shows 1:02:00:00.
				var remainingTime = GlobalTimer.Instance.Now() - finishTime;
			      remainingTime = remainingTime.Negate();
				timerLabel.text = string.Empty + remainingTime.Days + ":" + remainingTime.Hours.ToString("00") + ":" + remainingTime.Minutes.ToString("00") + ":" + remainingTime.Seconds.ToString("00");
				yield return new WaitForSecondsRealtime(1f);
			}
			else
			{
				timerLabel.text = "0:00:00:00";
				break;
			}
		}
	}
}
