/*
 * Fills the title and description labels with the translated terms, upper-cased.
 */
using UnityEngine;
using TMPro;

public class Tooltip : MonoBehaviour 
{
	public TextMeshProUGUI labelTitle, labelDesc;

	public void SetText(LocalizeTerm termTitle, LocalizeTerm termDesc)
	{
		labelTitle.text = I2.Loc.LocalizationManager.GetTermTranslation(termTitle.term).ToUpper();
		labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation(termDesc.term).ToUpper();
	}

}
