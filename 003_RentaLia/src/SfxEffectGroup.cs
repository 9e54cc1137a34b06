using System;
using UnityEngine;

/// <summary>
/// One set of clips of a PhysSfx: played for its sound type from minForceTier up. Clips are dealt
/// from a shuffled copy, reshuffled once all have played.
/// </summary>
[Serializable]
public class SfxEffectGroup
{
	public PhysSfx.SfxType sfxType;
	public int minForceTier;
	public AudioClip[] soundClips = new AudioClip[0];
	[NonSerialized]
	public AudioClip[] soundClipShuffle;
	public bool overrideLayer;
	public int layerIdOverride = -1;

	int nextClip;

	public void Shuffle()
	{
		for (int i = soundClipShuffle.Length - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			AudioClip clip = soundClipShuffle[i];
			soundClipShuffle[i] = soundClipShuffle[j];
			soundClipShuffle[j] = clip;
		}
		nextClip = 0;
	}

	/// <summary>
	/// A new round never starts with the clip that ended the last one.
	/// </summary>
	public AudioClip GetNextClip()
	{
		if (nextClip >= soundClipShuffle.Length)
		{
			AudioClip last = soundClipShuffle[soundClipShuffle.Length - 1];
			Shuffle();
			if (soundClipShuffle.Length > 1 && soundClipShuffle[0] == last)
			{
				soundClipShuffle[0] = soundClipShuffle[soundClipShuffle.Length - 1];
				soundClipShuffle[soundClipShuffle.Length - 1] = last;
			}
		}
		return soundClipShuffle[nextClip++];
	}
}
