using UnityEngine;
using TMPro;

/// <summary>
/// Colours the label on this object from a FontColour preset, darkened by a shade (1 = full
/// colour). Without a preset the label's own colour is the base.
/// </summary>
public class TextColour : MonoBehaviour
{
	public FontColour fontColour;

	Color baseColour;
	bool hasBase;
	float shade = 1f;

	void Start()
	{
		if (fontColour != null)
		{
			SetColour(fontColour);
		}
	}

	public void SetColour(FontColour colour)
	{
		fontColour = colour;
		baseColour = colour.colour;
		hasBase = true;
		Apply();
	}

	public void SetShade(float grey)
	{
		shade = grey;
		Apply();
	}

	void Apply()
	{
		TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
		if (!hasBase)
		{
			baseColour = label.color;
			hasBase = true;
		}

		Color col = baseColour;
		col.r *= shade;
		col.g *= shade;
		col.b *= shade;
		label.color = col;
	}
}
