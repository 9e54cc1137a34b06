/*
 * Picks a physics sound clip and an audio layer for a sound type and force tier from configured
 * effect groups; GetClip and GetLayerId both resolve the group through GetGroup, which prefers the
 * highest qualifying tier.
 */
using System;
using UnityEngine;

namespace PhysSFX
{
    public class PhysSfx : MonoBehaviour
    {
        public SfxEffectGroup[] SfxGroups;

        [SfxLayerPopup]
        public int layerId = -1;

        public AudioClip GetClip(SfxType soundType, int forceTier, AudioClip lastclip)
        {
            SfxEffectGroup curGroup = GetGroup(soundType, forceTier);
            if (curGroup != null && curGroup.soundClips.Length > 0)
            {
                if (curGroup != null && curGroup.soundClips.Length > 0)
                {
                    // Picks a random clip; if it equals lastclip the next one, wrapping, is used,
                    // so with 3 clips a repeat at index 2 gives index 0; a single clip still
                    // repeats.
                    int randClipIndex = UnityEngine.Random.Range(0, curGroup.soundClips.Length);
                    AudioClip newClip = curGroup.soundClips[randClipIndex];

                    if (curGroup.soundClips[randClipIndex] == lastclip)
                    {
                        newClip = curGroup.soundClips[(randClipIndex + 1) % curGroup.soundClips.Length];
                    }

                    return newClip;
                }
                else
                    return null;
            }
            else
                return null;
        }

        public int GetLayerId(SfxType soundType, int forceTier)
        {
            SfxEffectGroup curGroup = GetGroup(soundType, forceTier);
            // With no matching group or no override, falls back to the component's layerId, which
            // defaults to -1.
            if (curGroup != null && curGroup.overrideLayer)
                return curGroup.layerIdOverride;
            else
                return layerId;
        }

        SfxEffectGroup GetGroup(SfxType soundType, int forceTier)
        {
            SfxEffectGroup curGroup = null;
            for (int i = 0; i < SfxGroups.Length; i++)
            {
                SfxEffectGroup effectGroup = SfxGroups[i];
                // Groups with no clips, or with a minForceTier above forceTier, are skipped.
                if (effectGroup.soundClips.Length > 0 && forceTier >= effectGroup.minForceTier)
                {
                    if (curGroup == null || curGroup.minForceTier < effectGroup.minForceTier)
                    {
                        // An ANY group is taken only while nothing is chosen yet, and a later
                        // group must have a strictly higher tier, e.g. ANY tier 0 then DESTROY
                        // tier 2 yields DESTROY.
                        if ((((SfxType)effectGroup.sfxType == SfxType.ANY) && curGroup == null) || (SfxType)effectGroup.sfxType == soundType)
                            curGroup = effectGroup;
                    }
                }
            }

            return curGroup;
        }

        public enum SfxType
        {
            ANY = 0,
            DESTROY = 1,
            LOOSEN = 2,
            COLLISION_GENERAL = 3,
            COLLISION_WITH_BALL = 4,
        }
    }
}
