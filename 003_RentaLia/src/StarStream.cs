/*
 * Shows the first numStars star objects and hides all the rest.
 */
using UnityEngine;

public class StarStream : MonoBehaviour {
	public GameObject[] stars;

	public void SetNumStars(int numStars) {
		for (int i = 0; i < stars.Length; ++i) {
			stars[i].SetActive(i < numStars);
		}
	}
}
