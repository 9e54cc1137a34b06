using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The HUD's crew queue: the crew members still to be thrown this level, the first one being
/// the one loaded next. On endless levels a thrown member goes back to the end of the queue.
/// </summary>
public class CrewSelect : MonoBehaviour
{
	public AutoImage currentCrewIcon;
	public TextMeshProUGUI remainingLabel;

	List<PlayerThrowable> crew = new List<PlayerThrowable>();
	bool endless;

	public void SetCrew(List<PlayerThrowable> newCrew, bool endlessCrew)
	{
		crew = new List<PlayerThrowable>(newCrew);
		endless = endlessCrew;
		Refresh();
	}

	public void AddCrew(PlayerThrowable throwable)
	{
		crew.Add(throwable);
		Refresh();
	}

	public int RemainingCrew()
	{
		return crew.Count;
	}

	/// <summary>
	/// The member loaded next, or null when the queue is empty.
	/// </summary>
	public PlayerThrowable GetCurrentCrew()
	{
		return crew.Count > 0 ? crew[0] : null;
	}

	public void UseCrew()
	{
		if (crew.Count == 0)
		{
			return;
		}
		PlayerThrowable used = crew[0];
		crew.RemoveAt(0);
		if (endless)
		{
			crew.Add(used);
		}
		Refresh();
	}

	public List<PlayerThrowable> GetRemainingCrew()
	{
		return new List<PlayerThrowable>(crew);
	}

	void Refresh()
	{
		if (currentCrewIcon)
		{
			currentCrewIcon.gameObject.SetActive(crew.Count > 0);
			if (crew.Count > 0)
			{
				currentCrewIcon.SetSprite(crew[0].icon);
			}
		}
		if (remainingLabel)
		{
			remainingLabel.text = endless ? string.Empty : crew.Count.ToString();
		}
	}
}
