/*
 * Sizes the mask to a clamped fraction of this bar's width at full height; 0.25 on a 200-wide bar
 * gives 50.
 */
using UnityEngine;

public class FillBar : MonoBehaviour
{
	public RectTransform barMask;

	public void SetPercent(float percent)
	{
		Rect r = this.RectTransform().rect;
		barMask.sizeDelta = Vector2.right * (r.width * Mathf.Clamp(percent, 0f, 1f)) + Vector2.up * r.height;
	}
}
