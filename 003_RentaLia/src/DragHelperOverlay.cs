using UnityEngine;

public class DragHelperOverlay : MonoBehaviour
{
    /// <summary>
    /// Drag overlap will appear after this amount of time in seconds
    /// </summary>
    private const float timeUntillDragOverlapAppears = 10;

    public Animator dragOverlayAnim;

    bool forceInitialDragOverlay;

    float timeWaitingForShot;

    public void Init( bool forceInitialDragOverlay )
    {
        //Prepare default values for drag overlay
        timeWaitingForShot = 0;

        //Set if initial drag overlay is going to be show
        this.forceInitialDragOverlay = forceInitialDragOverlay;
    }

    void Update()
    {
        //If ball ready to be launched inside sling
        if ( Manager.Instance.isShootingAllowed() && !Manager.Instance.isBallLoadedInSling() )
        {
            // Forcing starts the timer just below the ten second threshold, so the hint appears on
            // the next frame that adds any time.
            if ( forceInitialDragOverlay )
            {
                forceInitialDragOverlay = false;
                timeWaitingForShot = 9.9f;
            }
            else
            {
                timeWaitingForShot += Time.deltaTime;
            }
        }
        else
        {
            // Any frame where shooting is blocked or a ball is in the sling resets the wait, so
            // the hint needs an uninterrupted ten seconds.
            timeWaitingForShot = 0f;
        }

        //Set animation to drag overhap
        dragOverlayAnim.SetBool( "Active", timeWaitingForShot >= timeUntillDragOverlapAppears );

    }
}
