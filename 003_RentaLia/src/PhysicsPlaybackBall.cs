using UnityEngine;

/// <summary>
/// A ball's playback: after breaking through a block the ball keeps its recorded motion, from
/// where it is now.
/// </summary>
public class PhysicsPlaybackBall : PhysicsPlayback
{
    public void PlaybackLastCollision(Vector3 position)
    {
        PlaybackLastFrame();
        if (rBody)
        {
            rBody.position = position;
        }
    }
}
