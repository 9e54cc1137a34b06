using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts named reasons to block touches. While any code is held, the GraphicRaycaster on this
/// object is disabled, or, when a raycastTarget graphic is set, that graphic catches raycasts.
/// </summary>
public class TouchScreen : MonoBehaviour 
{
	public Graphic raycastTarget;
	
	public List<string> touchScreenCodes = new List<string>();

	private void Awake()
	{
		Clean();
	}
	
	public void Clean()
	{
		touchScreenCodes.Clear();
		
		SetTouchScreen();
	}	

	public void Screen(bool up, string code)
	{
		// Adding a code already held, or removing one that is absent, changes nothing.
		if(up)
		{
			if(!touchScreenCodes.Contains(code))
			{
				touchScreenCodes.Add(code);	
			}
		}
		else
		{
			if(touchScreenCodes.Contains(code))
			{
				touchScreenCodes.Remove(code);
			}
		}

		SetTouchScreen();
	}
	
	void SetTouchScreen()
	{
		if(raycastTarget == null)
		{
			GetComponent<GraphicRaycaster>().enabled = !Up();
		}
		else
		{
			raycastTarget.raycastTarget = Up();
		}
	}
	
	public bool Up()
	{
		return touchScreenCodes.Count > 0;
	}
	
}
