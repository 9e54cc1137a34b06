/*
 * A menu button that sets the Animator's "Rollover" flag while hovered and, on click, plays its
 * sound and asks the enclosing MenuList to select it; ValidPointer must accept each event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuListItem : BasicButton
{

    public object menuData;
    public AudioClip clickSound;

    public override void OnPointerEnter(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            GetComponent<Animator>().SetBool("Rollover", true);
        }
    }

    public override void OnPointerExit(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            GetComponent<Animator>().SetBool("Rollover", false);
        }
    }

    public override void OnPointerClick(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            AudioManager.Instance.PlaySound(clickSound, 0f);
            // MenuList ignores clicks on the item already highlighted, so re-clicking only plays
            // the sound.
            GetComponentInParent<MenuList>().SelectMenuListItem(this);
        }
    }
}
