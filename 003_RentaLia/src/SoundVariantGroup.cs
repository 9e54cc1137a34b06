/*
 * Plays a randomly chosen clip from a list, either on a passed audio source or on this object's
 * own source, which Start finds if none is assigned.
 */
using UnityEngine;

public class SoundVariantGroup : MonoBehaviour {

	public AudioSource src;
	public AudioClip[] clips = new AudioClip[0];

	// Use this for initialization
	void Start () {
		if (!src) {
			src = GetComponent<AudioSource> ();
		}
	}

	public void PlaySound(AudioSource s= null)
	{
		// With an empty clip list nothing plays. GetSound itself needs at least one clip.
		if (clips.Length > 0) {
			if (s) {
				s.clip = GetSound ();
				s.Play ();
			} else {
				src.clip = GetSound ();
				src.Play ();
			}
		}

	}

	public AudioClip GetSound()
	{		
		// The integer Range excludes the upper bound, so any index from 0 to Length - 1 can be
		// picked.
		return clips [Random.Range(0,clips.Length)];
	}

}
