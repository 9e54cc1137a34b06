/*
 * Each frame, moves this area up by half the score widget's height while that widget is inactive
 * in the hierarchy, and back to zero once it is active again.
 */
using UnityEngine;

public class TopRightHudWidgetArea : MonoBehaviour
{
	public RectTransform scoreWidget;

	private RectTransform t;
	private bool scoreVisible = true;

	void Start()
	{
		t = GetComponent<RectTransform>();
	}

	void Update()
	{
		if(scoreVisible != scoreWidget.gameObject.activeInHierarchy)
		{
			if(scoreWidget.gameObject.activeInHierarchy)
				t.anchoredPosition = Vector3.zero;
			else
				t.anchoredPosition = new Vector3(0, scoreWidget.sizeDelta.y / 2);
			scoreVisible = !scoreVisible;
		}
	}
}
