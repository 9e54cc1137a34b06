/*
 * Popup content that holds an unlock image and a text label.
 */
using UnityEngine;
using TMPro;

public class UnlockDescription : PopupContent{	
	public Sprite unlockImage;

	public TextMeshProUGUI label;
}
