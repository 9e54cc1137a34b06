using UnityEngine;

/// <summary>
/// Cartoon iris for tutorials: the shade covers the screen except a circle (iris) that closes in
/// on the highlighted object. Highlighting null opens the iris out and hides it.
/// </summary>
public class LoonyToons : MonoBehaviour
{
	public RectTransform iris;
	public float padding = 1.5f;
	public float openSize = 4000f;

	Vector3 fromPos, toPos;
	float fromSize, toSize;
	float duration, elapsed;
	bool hideWhenDone;
	bool tweening;

	public void SetHighlight(Transform target, float time)
	{
		if (target != null && !iris.gameObject.activeSelf)
		{
			iris.position = target.position;
			iris.sizeDelta = Vector2.one * openSize;
			iris.gameObject.SetActive(true);
		}

		fromPos = iris.position;
		fromSize = iris.sizeDelta.x;
		toPos = target != null ? target.position : iris.position;
		toSize = openSize;
		RectTransform rect = target as RectTransform;
		if (rect != null)
		{
			toSize = Mathf.Max(rect.rect.width, rect.rect.height) * padding;
		}

		hideWhenDone = target == null;
		duration = time;
		elapsed = 0f;
		tweening = true;
	}

	void Update()
	{
		if (!tweening)
		{
			return;
		}

		elapsed += Time.unscaledDeltaTime;
		float k = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		iris.position = Vector3.Lerp(fromPos, toPos, k);
		iris.sizeDelta = Vector2.one * Mathf.Lerp(fromSize, toSize, k);

		if (k >= 1f)
		{
			tweening = false;
			if (hideWhenDone)
			{
				iris.gameObject.SetActive(false);
			}
		}
	}
}
