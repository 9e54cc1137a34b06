using UnityEngine;
using TMPro;
using I2.Loc;

/// <summary>
/// Holds an I2 term (menu titles, crew names, tooltips). A text on the same object shows its
/// translation.
/// </summary>
public class LocalizeTerm : MonoBehaviour
{
	[LocalizedTerm]
	public string term;

	void Start()
	{
		TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
		if (label != null)
		{
			label.text = LocalizationManager.GetTermTranslation(term);
		}
	}
}
