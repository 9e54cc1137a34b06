/*
 * Button that plays a squish animation and fires onClick only after the release animation ends.
 * Pointer down sets the animator's Press flag. Pointer up clears the flag and starts the Click
 * coroutine, but only while Press is still set and no click is running. Leaving the button, or
 * dragging past DEAD_ZONE, runs Cancel instead, and long drags go to the parent scroller.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Events;

[ExecuteInEditMode]
public class SquishButton : BasicButton, IDragHandler
{
    public Animator animator;

    public UnityEvent onClick;

    public AudioClip clickSound;

    /// <summary>
    /// True while Click runs, so further releases are ignored until onClick has fired.
    /// </summary>
    bool performingPress;

    Animator GetAnimator()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        return animator;
    }

    #region IPointerClickHandler Members

    public override void OnPointerClick(PointerEventData data)
    {}

    #endregion

    #region IPointerEnterHandler Members

    public override void OnPointerEnter(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            if (!data.dragging)
            {
                var anim = GetAnimator();
                anim.SetBool("Rollover", true);
            }
        }
    }

    #endregion

    #region IPointerExitHandler Members

    public override void OnPointerExit(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            Cancel();
        }
    }

    #endregion

    void Cancel()
    {
        var anim = GetAnimator();
        anim.SetBool("Rollover", false);
        // The Cancel trigger fires only if a press was pending, so leaving the button without a
        // prior press does not play it.
        if (anim.GetBool("Press"))
        {
            anim.SetTrigger("Cancel");
        }
        anim.SetBool("Press", false);
    }

    #region IPointerDownHandler Members

    public override void OnPointerDown(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            var anim = GetAnimator();
            anim.SetBool("Press", true);
        }
    }

    #endregion

    #region IPointerUpHandler Members

    public override void OnPointerUp(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            if (!performingPress)
            {
                var anim = GetAnimator();
                if (data.dragging)
                {
                    if ((data.pressPosition - data.position).magnitude > DEAD_ZONE)
                    {
                        Cancel();
                        return;
                    }
                }
                // Press is already false if the pointer left the button before release, so such a
                // release does not click.
                if (anim.GetBool("Press"))
                {
                    anim.SetBool("Press", false);
                    StartCoroutine(Click());
                }
            }
        }
    }

    #endregion

    IEnumerator Click()
    {
        performingPress = true;
        var touchScreen = GetComponentInParent<TouchScreen>();
        // The parent TouchScreen is switched on under the "Button" label before the animation wait
        // and switched off again just before onClick runs.
        touchScreen.Screen(true, "Button");
        AudioManager.Instance.PlaySound(clickSound);
        // Waiting two frames lets the animator move to the state started by clearing Press before
        // its length is read. The wait uses real time, so it ignores timeScale.
        yield return null;
        yield return null;
        var animator = GetAnimator();
        yield return new WaitForSecondsRealtime(animator.GetCurrentAnimatorStateInfo(0).length);
        touchScreen.Screen(false, "Button");
        onClick.Invoke();
        performingPress = false;
    }

    #region IDragHandler Members

    public void OnDrag(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            if ((data.pressPosition - data.position).magnitude > DEAD_ZONE)
            {
                var scroller = GetComponentInParent<DragHandler>();
                if (scroller != null)
                {
                    data.pointerDrag = scroller.gameObject;
                    scroller.OnBeginDrag(data);
                }
            }
        }
    }

    #endregion
}
