/*
 * Holds the shared tuning and assets for crew and guest capsules: adherence, both block looks, the
 * destroy and lucky vortex effect prefabs, and two sounds.
 */
using UnityEngine;


public class CrewCapsuleMat : MonoBehaviour
{
    public float adherence;
    public BlockLook blockLook;
    public BlockLook guestBlockLook;
    public GameObject destroyEffectPrefab;
    public GameObject destroyGuestEffectPrefab;
    public GameObject destroyLuckyEffectPrefab;
    public GameObject LuckyVortexEffectPrefab;
    public AudioClip luckyDestroySfx;
    public AudioClip destroySfx;
}
