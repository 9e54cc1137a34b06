/*
 * Drives a button's Animator from pointer events and fires onClick only after a release. Pointer
 * down sets Press, and pointer up clears it and starts Click. Pointer exit, or a release dragged
 * beyond the dead zone, goes through Cancel instead. Click blocks touches through the parent
 * TouchScreen, plays the sound, waits out the current animation and then invokes onClick.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[ExecuteInEditMode]
public class SquishButton2 : BasicButton, IDragHandler
{
    public Animator animator;
    public UnityEvent onClick;
    public AudioClip clickSound;

    /// <summary>
    /// Screen-pixel distance between the press and the current position beyond which a drag counts
    /// as leaving the button.
    /// </summary>
    private const float DEAD_ZONE = 50;

    private Animator GetAnimator()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        return animator;
    }

    override
    public void OnPointerClick(PointerEventData data)
    {
        // The animation should handle this
    }

    override
    public void OnPointerEnter(PointerEventData data)
    {
        if (!ValidPointer(data))
        {
            // Eat the message, it wasn't for us.
            return;
        }

        if (!data.dragging)
        {
            Animator a = this.GetAnimator();
            a.SetBool("Rollover", true);
        }
    }

    override
    public void OnPointerExit(PointerEventData data)
    {
        if (!ValidPointer(data))
        {
            // Eat the message, it wasn't for us.
            return;
        }

        this.Cancel();
    }

    override
    public void OnPointerDown(PointerEventData data)
    {
        if (!ValidPointer(data))
        {
            // Eat the message, it wasn't for us.
            return;
        }
        Animator a = this.GetAnimator();
        a.SetBool("Press", true);
    }

    override
    public void OnPointerUp(PointerEventData data)
    {
        if (!ValidPointer(data))
        {
            // Eat the message, it wasn't for us.
            return;
        }

        Animator a = this.GetAnimator();

        if (data.dragging)
        {
            // Only a strictly larger distance cancels: a press at (100,100) released at (130,140)
            // is exactly 50 away, so it still clicks.
            if ((data.pressPosition - data.position).magnitude > DEAD_ZONE)
            {
                this.Cancel();
                return;
            }
        }

        // Press may already be false after Cancel from pointer exit, in which case the release
        // does nothing.
        if (a.GetBool("Press"))
        {
            a.SetBool("Press", false);
            this.StartCoroutine(this.Click());
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (!ValidPointer(data))
        {
            // Eat the message, it wasn't for us.
            return;
        }

        if ((data.pressPosition - data.position).magnitude > DEAD_ZONE)
        {
            DragHandler dragHandler = this.GetComponentInParent<DragHandler>();

            if (dragHandler != null)
            {
                // Handing pointerDrag to the parent DragHandler makes the event system send later
                // drag events there, letting an enclosing area take over.
                data.pointerDrag = dragHandler.gameObject;
                dragHandler.OnBeginDrag(data);
            }
        }
    }

    private void Cancel()
    {
        Animator a = this.GetAnimator();

        // Return to idle

        a.SetBool("Rollover", false);

        // Cancel the press

        if (a.GetBool("Press"))
        {
            a.SetTrigger("Cancel");
        }
        a.SetBool("Press", false);
    }

    private IEnumerator Click()
    {
        TouchScreen screen = this.GetComponentInParent<TouchScreen>();

        screen.Screen(true, "Button");

        AudioManager.Instance.PlaySound(clickSound);

        // Two frames pass before the state length is read, and the wait uses real time so it
        // ignores timeScale.
        yield return null;
        yield return null;

        Animator animator = this.GetAnimator();

        yield return new WaitForSecondsRealtime(animator.GetCurrentAnimatorStateInfo(0).length);

        screen.Screen(false, "Button");

        this.onClick.Invoke();
    }
}
