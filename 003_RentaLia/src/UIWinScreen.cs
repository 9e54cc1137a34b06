/*
 * On enable, shows the first starsAchieved stars, capped at the array length, and hides the rest:
 * 2 of 3 shows stars 0 and 1.
 */
using UnityEngine;

public class UIWinScreen : MonoBehaviour {
	public GameObject[] starSprites;

	void OnEnable () {
		int starsAchieved = Mathf.Min(Manager.Instance.gameMode.GetGameGoalProgress().starsAchieved, starSprites.Length);

		for(int i = 0; i < starsAchieved; ++i){
			starSprites[i].SetActive(true);
		}

		if(starsAchieved < starSprites.Length){
			for(int i = starsAchieved; i < starSprites.Length; ++i){
				starSprites[i].SetActive(false);
			}
		}
	}
}
