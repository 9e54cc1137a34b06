/*
 * Rolls scoreLabel from the previous score to the new one over scoreTime seconds, easing out along
 * a sine curve.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

public class ScoreWidget : MonoBehaviour {
	private const float UPDATE_REPEAT = 0.05f;

	public TextMeshProUGUI scoreLabel;

	private int score;
	private int prevScore;

	public float scoreTime;
	private float scoreTimer;

	public int Score{
		get{
			return score;
		}
		set{
			// A value set mid-roll keeps the roll's starting value and restarts the timer.
			if (scoreTimer == 0) {
				prevScore = score;
			}
			score = value;
			scoreTimer = scoreTime;
		}
	}

	// Use this for initialization
	void Start () {
		SetText (score);
	}
	
	// Update is called once per frame
	void Update () {
		if (scoreTimer > 0) {
			float time = Mathf.Repeat (scoreTimer, UPDATE_REPEAT);
			scoreTimer -= Time.deltaTime;

			if (scoreTimer <= 0) {
				scoreTimer = 0.0f;
			}

			if (time < Mathf.Repeat (scoreTimer, UPDATE_REPEAT) || scoreTimer == 0) {
				// For example, 100 to 200 with scoreTime 1: at half time sin(π/4)≈0.71 shows 170,
				// and at zero it shows 200.
				SetText (prevScore + (int)((score - prevScore) * Mathf.Sin (Mathf.PI / 2.0f * (1.0f - scoreTimer / scoreTime))));
			}
		}
	}

	void SetText(int current){
		scoreLabel.text = current.ToString ();
	}
}
