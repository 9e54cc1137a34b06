/*
 * Shows one tooltip at a time from a prefab under this object, reached through a static Instance
 * set in Awake. ShowTooltip ignores a request whose title is already shown and otherwise restarts
 * the display coroutine. That coroutine fades out any current tooltip and creates the new one. It
 * keeps the new tooltip for up to five seconds or until the left mouse button is pressed, then
 * fades and destroys it.
 */
using System.Collections;
using UnityEngine;

public class TooltipHandler : MonoBehaviour 
{
	public GameObject tooltipPrefab;
	GameObject tooltipObj;
	string currentTitleTerm;

	Vector2 offset = Vector2.one * -20.0f;
	Coroutine tooltipCoroutine;

	static public TooltipHandler Instance;

	void Awake()
	{
		Instance = this;
	}

	public void ShowTooltip(Vector3 position, string termTitle, string termDesc)
	{
		if(termTitle != currentTitleTerm)
		{
			if(tooltipCoroutine != null)
			{
				StopCoroutine(tooltipCoroutine);

			}

			tooltipCoroutine = StartCoroutine(WaitToolTip(position, termTitle, termDesc));
		}
	}

	IEnumerator WaitToolTip(Vector3 position, string termTitle, string termDesc) 
	{
		currentTitleTerm = termTitle;

		if(tooltipObj != null) 
		{
			tooltipObj.GetComponent<Animator>().SetTrigger("Out");
			yield return new WaitForSeconds(0.5f);

			Destroy(tooltipObj);
		}

		tooltipObj = Instantiate(tooltipPrefab, transform, false);
		tooltipObj.transform.position = position;
		// Shifted 20 units left and down in local space from the given position.
		tooltipObj.transform.localPosition += (Vector3)offset;

		Tooltip tooltip = tooltipObj.GetComponent<Tooltip>();
		tooltip.labelTitle.text = I2.Loc.LocalizationManager.GetTermTranslation(termTitle).ToUpper();
		tooltip.labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation(termDesc).ToUpper();

		float tooltipTime = 5.0f;
		yield return new WaitForSeconds(0.5f);

		while(tooltipTime > 0 && !Input.GetMouseButtonDown(0))
		{
			tooltipTime -= Time.deltaTime;
			yield return null;
		}

		tooltipObj.GetComponent<Animator>().SetTrigger("Out");
		yield return new WaitForSeconds(0.5f);

		Destroy(tooltipObj);
		tooltipObj = null;
		tooltipCoroutine = null;
		// Cleared so that the same title can be shown again.
		currentTitleTerm = null;
	}
}
