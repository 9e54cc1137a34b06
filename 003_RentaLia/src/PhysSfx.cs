/*
 * Picks a sound clip and an audio layer id for a physics sound event from inspector-set groups, by
 * sound type and force tier. Init gives each group its own copy of the clips and shuffles it.
 * GetClip and GetLayerId both select a group through GetGroup.
 */
using UnityEngine;
using PhysSFX;

[DLCGroupByType]
public class PhysSfx : MonoBehaviour
{
	public enum SfxType { ANY, DESTROY, LOOSEN, COLLISION_GENERAL, COLLISION_WITH_BALL};

	public SfxEffectGroup[] SfxGroups;

	[SfxLayerPopup]//used for custom editors
	public int layerId = -1;

	public void Init() {
		foreach (SfxEffectGroup group in SfxGroups) {
			// A new array, so reordering it leaves soundClips in its set order.
			group.soundClipShuffle = new AudioClip[group.soundClips.Length];		
			for(int i = 0; i < group.soundClips.Length; i++) {
				group.soundClipShuffle[i] = group.soundClips[i];
			}
			if (group.soundClipShuffle.Length > 0)
				group.Shuffle ();
		}
	}

	public AudioClip GetClip(PhysSfx.SfxType soundType, int forceTier, AudioClip lastclip) {
		SfxEffectGroup soundGroup = GetGroup(soundType, forceTier);
		if (soundGroup!=null && soundGroup.soundClips.Length>0) {
			return soundGroup.GetNextClip ();
		}
		return null;
	}

	public int GetLayerId(PhysSfx.SfxType soundType, int forceTier) {
		SfxEffectGroup soundGroup = GetGroup(soundType, forceTier);
		if (soundGroup != null && soundGroup.overrideLayer) {
			return soundGroup.layerIdOverride;
		}
		// Used when no group matches or the chosen group has no override.
		return layerId;
	}

	SfxEffectGroup GetGroup(PhysSfx.SfxType soundType, int forceTier)
	{
		//select group
		SfxEffectGroup soundGroup = null;
		for (int i = 0; i < SfxGroups.Length; i++)
		{
			// Empty groups, and groups whose minForceTier is above the force, are never picked.
			if (SfxGroups[i].soundClips.Length > 0 && forceTier >= SfxGroups[i].minForceTier)
			{
				//looking for the highest force tier that's still not above the force passed in
				if (soundGroup == null || soundGroup.minForceTier < SfxGroups[i].minForceTier) {
					//default type ANY, fall to the first to be safe
					if ((SfxGroups [i].sfxType == SfxType.ANY && soundGroup == null) || SfxGroups [i].sfxType == soundType) {						
						soundGroup = SfxGroups [i];
					}
				}
			}
		}
		return soundGroup;
	}

}
