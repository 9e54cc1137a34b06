/*
 * Polls the total score every frame and rewrites the label only when it changes; starting
 * lastScore at -1 makes a first score of zero still get written.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScoreScreen : MonoBehaviour {
    public Text scoreText;

    private int lastScore = -1;

    // Update is called once per frame
    void Update () {
        if (Manager.Instance.gameMode && Manager.Instance.gameMode.GetGameGoalProgress().GetTotalScore() != lastScore) {
	        lastScore = Manager.Instance.gameMode.GetGameGoalProgress().GetTotalScore();
	        scoreText.text = lastScore.ToString();
        }
	}
}
