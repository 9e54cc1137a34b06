using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays physics sounds (the level controller's physEffectMan). The force picks a tier: each
/// PhysSfx offers clips per sound type from a minimum tier up. Sounds on one sfx layer are spaced
/// at least minLayerInterval apart so a collapse does not play hundreds at once.
/// </summary>
public class PhysicsEffectManager : MonoBehaviour
{
    /// <summary>
    /// The force each tier starts at: with {0, 5, 15, 40} a force of 20 is tier 2.
    /// </summary>
    public float[] forceTierThresholds = { 0f, 5f, 15f, 40f };
    public float minLayerInterval = 0.05f;

    private Dictionary<UniqueIDRef, PhysSfx> loadedSfx = new Dictionary<UniqueIDRef, PhysSfx>();
    private Dictionary<PhysSfx, AudioClip> lastClips = new Dictionary<PhysSfx, AudioClip>();
    private Dictionary<int, float> layerLastPlayed = new Dictionary<int, float>();

    /// <summary>
    /// A general collision with a ball plays the sfx's ball-collision sound. mat is the hit
    /// block's material, when there is one.
    /// </summary>
    public void HandleAudioForCollision(GameObject src, UniqueIDRef sound, PhysSfx.SfxType sfxType, bool ballHit, float force, BlockMaterialType mat = null)
    {
        if (!sound)
        {
            return;
        }
        PhysSfx sfx = GetSfx(sound);
        if (sfx == null)
        {
            return;
        }
        if (ballHit && sfxType == PhysSfx.SfxType.COLLISION_GENERAL)
        {
            sfxType = PhysSfx.SfxType.COLLISION_WITH_BALL;
        }

        int tier = GetForceTier(force);
        int layer = sfx.GetLayerId(sfxType, tier);
        float lastTime;
        if (layer >= 0 && layerLastPlayed.TryGetValue(layer, out lastTime) && Time.time - lastTime < minLayerInterval)
        {
            return;
        }

        AudioClip lastClip;
        lastClips.TryGetValue(sfx, out lastClip);
        AudioClip clip = sfx.GetClip(sfxType, tier, lastClip);
        if (clip == null)
        {
            return;
        }
        lastClips[sfx] = clip;
        if (layer >= 0)
        {
            layerLastPlayed[layer] = Time.time;
        }
        AudioManager.Instance.PlaySound(clip);
    }

    private int GetForceTier(float force)
    {
        int tier = 0;
        for (int i = 1; i < forceTierThresholds.Length; i++)
        {
            if (force >= forceTierThresholds[i])
            {
                tier = i;
            }
        }
        return tier;
    }

    private PhysSfx GetSfx(UniqueIDRef sound)
    {
        PhysSfx sfx;
        if (!loadedSfx.TryGetValue(sound, out sfx))
        {
            sfx = DataManager.Instance.LoadObjectSYNC<PhysSfx>(sound);
            if (sfx != null)
            {
                sfx.Init();
            }
            loadedSfx[sound] = sfx;
        }
        return sfx;
    }
}
