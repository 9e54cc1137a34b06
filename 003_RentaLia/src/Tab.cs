/*
 * A tab button driven by Animator flags. Clicks are ignored, a valid pointer down asks the parent
 * Tabs to select it, and pointer enter and exit toggle Rollover.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class Tab : BasicButton
{
	public bool attemptMenuRestoration = false;

	Sprite newIcon;
	
	public AudioClip pressSound;
	/// <summary>
	/// Left empty so that selection happens on pointer down only.
	/// </summary>
	public override void OnPointerClick(PointerEventData data)
	{
		
	}
		
	public override void OnPointerEnter(PointerEventData data)
	{
		if(ValidPointer(data))
		{
			Animator anim = GetComponent<Animator>();
			anim.SetBool("Rollover", true);
		}
	}	
	
	public override void OnPointerExit(PointerEventData data)
	{
		if(ValidPointer(data))
		{
			Animator anim = GetComponent<Animator>();
			anim.SetBool("Rollover", false);	
		}
	}
	
	public override void OnPointerDown(PointerEventData data)
	{
		if(ValidPointer(data))
		{
			GetComponentInParent<Tabs>().TrySelectTab(this);
		}
	}
		
	public void Select()
	{
		Animator anim = GetComponent<Animator>();
		anim.SetBool("Selected", true);	
	}
	
	public void Deselect()
	{
		Animator anim = GetComponent<Animator>();
		anim.SetBool("Selected", false);	
	}
	
	
	/// <summary>
	/// The sprite is held until ChangeIconMid applies it to the first child and clears it; with no
	/// sprite held, ChangeIconMid changes nothing.
	/// </summary>
	public void ChangeIcon(Sprite icon)
	{
		newIcon = icon;	
		
		Animator anim = GetComponent<Animator>();
		anim.SetTrigger("Change Icon");		
	}
	
	
	public void ChangeIconMid()
	{
		if(newIcon != null)
		{
			transform.GetChild(0).GetComponent<AutoImage>().SetSprite(newIcon);
		}
		
		newIcon = null;
	}
	
}
