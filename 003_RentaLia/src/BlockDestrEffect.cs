using UnityEngine;

/// <summary>
/// Pooled debris effect of a destroyed block; both systems take the block's colour.
/// </summary>
public class BlockDestrEffect : MonoBehaviour
{
    public ParticleSystem p1;
    public ParticleSystem p2;

    public void SetColor(Color color)
    {
        var main1 = p1.main;
        main1.startColor = new ParticleSystem.MinMaxGradient(color);
        var main2 = p2.main;
        main2.startColor = new ParticleSystem.MinMaxGradient(color);
    }
}
