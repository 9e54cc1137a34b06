using UnityEngine;
using TMPro;
using I2.Loc;

/// <summary>
/// Added by AutoText: the text typed into the label is looked up as a term and replaced by its
/// translation (a text that is no term stays as it is).
/// </summary>
public class LocalizeSearch : MonoBehaviour
{
	void Start()
	{
		TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
		if (label != null && !string.IsNullOrEmpty(label.text))
		{
			label.text = LocalizationManager.GetTermTranslation(label.text);
		}
	}
}
