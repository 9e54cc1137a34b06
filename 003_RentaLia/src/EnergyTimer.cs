/*
 * Every half second of real time, asks Energy for the remaining refill time, sets the Animator's
 * Show flag from whether that text is non-empty, and shows it in the label when present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SecPlayerPrefs;

public class EnergyTimer : MonoBehaviour {

	public TextMeshProUGUI timerLabel;

	private void Start()
	{
		StartCoroutine(TimerUpdate());		
	}
	
	IEnumerator TimerUpdate()
	{
		Animator tab = GetComponent<Animator>();
		
		while(true)
		{
			yield return new WaitForSecondsRealtime(0.5f);
			
			string timeString = Energy.GetRemainingTime();
			bool showTime = !(string.IsNullOrEmpty(timeString));
			
			tab.SetBool("Show", showTime);

			if(showTime)
			{
				timerLabel.text = timeString;				
			}
		}
	}
}
