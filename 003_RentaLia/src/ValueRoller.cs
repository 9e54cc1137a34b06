/*
 * Animates an integer label toward a new Value with a sine ease-out. It uses unscaled time, so it
 * still rolls while timeScale is zero, and fires registered callbacks as the shown number passes
 * their keys.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TMPro;

public class ValueRoller : MonoBehaviour {
	private const float UPDATE_REPEAT = 0.05f;

	public TextMeshProUGUI valueLabel;

	public string toStringMod;

	public string postFix;

	private int currentValue;
	private int previousValue;

	private float valueTimer;
	public float valueTime = 0.5f;

	public int Value{
		get{
			return currentValue;
		}
		set{
			if (value != currentValue) {
				// Starting from DisplayValue makes a mid-roll change continue from the number on
				// screen, not from the old target.
				previousValue = DisplayValue;
				currentValue = value;
				valueTimer = valueTime;
			}
		}
	}

	public int DisplayValue{
		get{
			return previousValue + (int)((currentValue - previousValue) * Mathf.Sin (Mathf.PI / 2.0f * (1.0f - valueTimer / valueTime)));
		}

		set{
			// Jumps straight to the value, with no roll and no callbacks.
			currentValue = value;
			valueTimer = 0.0f;

			SetText (currentValue);
		}
	}

	// Use this for initialization
	void Start () {
		SetText (Value);
	}
	
	// Update is called once per frame
	void Update () {
		if (valueTimer > 0) {
			float time = Mathf.Repeat (valueTimer, UPDATE_REPEAT);

			int prevVal = DisplayValue;

			valueTimer -= Time.unscaledDeltaTime;

			if (valueTimer <= 0) {
				valueTimer = 0.0f;
			}

			int currVal = DisplayValue;

			foreach (var pair in valueAction) {
				// Fires only when a key is passed going up. Rolling from 0 to 100 fires keys 1 to
				// 100, but never key 0 and never any key on a downward roll.
				if (prevVal < pair.Key && pair.Key <= currVal) {
					pair.Value ();
				}
			}

			if (time < Mathf.Repeat (valueTimer, UPDATE_REPEAT) || valueTimer == 0) {
				SetText (DisplayValue);
			}
		}
	}

	void SetText(int value){
		if (valueLabel != null) {
			valueLabel.text = value.ToString (toStringMod) + postFix;
		}
	}

	public bool IsRolling(){
		return valueTimer > 0;
	}

	public void SetPostfix(string post){
		postFix = post;

		SetText (currentValue);
	}

	public Dictionary<int, UnityEngine.Events.UnityAction> valueAction = new Dictionary<int, UnityEngine.Events.UnityAction>();
}
