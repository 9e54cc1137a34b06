/*
 * Starts DOTween rotation shakes on the main camera and keeps them in a list so EndShake can kill
 * them all at once; each tween's kill and complete callbacks prune finished tweens from that list.
 */
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;

public class CamShaker : MonoBehaviour
{
    List<Tweener> tweeners = new List<Tweener>();

    public void DoShake()
    {

        var shake = Camera.main.DOShakeRotation(Random.Range(.25f, .6f), Random.Range(0.75f, 1.5f) , Random.Range(10,30));
        shake.OnKill(OnTweenComplete);
        shake.OnComplete(OnTweenComplete);

        tweeners.Add(shake);
    }

    public Tweener DoShakeLoop()
    {

        // A 100 second shake stands in as a loop; the caller gets the tween back to stop it.
        var shake = Camera.main.DOShakeRotation(100f, Random.Range(0.75f, 1.5f), Random.Range(10, 30));
        shake.OnComplete(OnTweenComplete);
        shake.OnKill(OnTweenComplete);

        tweeners.Add(shake);
        return shake;
    }

    public void EndShake(bool considerCompleted)
    {
        // Walks backwards: a completed tween removes itself from the list while it is killed.
        for (int i = tweeners.Count - 1; i >= 0; --i)
        {
            tweeners[i].Kill(considerCompleted);
        }
    }

    void OnTweenComplete()
    {
        // The index only advances when nothing was removed, so the element shifted into slot i is
        // still checked.
        for (int i = 0; i < tweeners.Count;)
        {
            if (tweeners[i].IsComplete())
            {
                tweeners.Remove(tweeners[i]);
            }
            else
            {
                ++i;
            }
        }
    }
}
