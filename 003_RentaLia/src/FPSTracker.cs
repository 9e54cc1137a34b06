/*
 * Measures average frame time over roughly one-second windows and flags slowness after repeated
 * slow windows.
 */
using UnityEngine;

public class FPSTracker : MonoBehaviour
{
	static FPSTracker instance;
	public static FPSTracker Instance{ get{ return instance; } }

	private float frametimer = 0;
	private int framecounter = 0;

	private float fps = 60;
	public float FPS{ get{ return fps; } }

	public float FPSTarget = 30f;

	public bool IsSlow{ get {
		return IsSlowerCounter > 3;
	} }

	private int IsSlowerCounter;


	void Awake()
	{
		instance = this;
	}

	// Update is called once per frame
	void Update ()
	{
		frametimer += Time.deltaTime;
		++framecounter;

		if (frametimer > 1f)
		{
			// Holds average seconds per frame, not frames per second.
			fps = frametimer/framecounter;
			frametimer = 0;
			framecounter = 0;

			// With FPSTarget 30 the marker is 1/21 ≈ 0.0476 s. Each window above it increments the
			// counter, and any faster window resets it, so IsSlow needs four slow windows in a
			// row.
			var fpsMarker = 1f/(FPSTarget*0.7f);
			if (fps > fpsMarker)
			{
				++IsSlowerCounter;
			}
			else
			{
				IsSlowerCounter = 0;
			}
		}
	}
}
