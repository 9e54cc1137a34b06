/*
 * A coroutine sends one CrewStream along the path for each remaining crew, spaced by timeBetween,
 * then waits once more and invokes done.
 */
using UnityEngine;
using System.Collections;

public class CrewStreamSpawner : MonoBehaviour{
	public GameObject streamPrefabs;
	public Spline path;
	public float timeBetween;
	public AudioClip streamSound;

	public void Init(UnityEngine.Events.UnityAction done){
		StartCoroutine (SpawnStreams (done));
	}

	IEnumerator SpawnStreams(UnityEngine.Events.UnityAction done){
		CrewSelect crewSelect = Manager.Instance.hud.crewSelect;

		// Ends when no crew is left or when either endless-balls setting is on. In endless mode no
		// streams spawn, and done fires after a single wait.
		while (crewSelect.RemainingCrew() > 0 && (SecPlayerPrefs.SecurePlayerPrefs.GetInt ("EndlessAllBalls", 0) == 0 && !Manager.Instance.levelData.levelDataObject.GetEndlessBalls ())) {
			CrewStream temp = ((GameObject)Instantiate (streamPrefabs, transform, false)).GetComponent<CrewStream> ();

			temp.Init (path, crewSelect.GetCurrentCrew ());

			crewSelect.UseCrew ();

			AudioManager.Instance.PlaySound (streamSound);
			
			yield return new WaitForSeconds (timeBetween);
		}

		yield return new WaitForSeconds (timeBetween);

		if (done != null) {
			done ();
		}
	}
}
