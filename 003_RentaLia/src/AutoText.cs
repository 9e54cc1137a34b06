/*
 * On Start, equips its GameObject with localization helpers and a TextMeshPro UI text using the
 * assigned font, then removes itself.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
[AddComponentMenu("UI/AutoText")]
public class AutoText : MonoBehaviour {

	public TMP_FontAsset fontAsset;
	// Use this for initialization
	void Start () {
	    gameObject.AddComponent<LocalizeSearch>();
	    gameObject.AddComponent<TextColour>();
	    TextMeshProUGUI tmp = gameObject.AddComponent<TextMeshProUGUI>();
	    tmp.font = fontAsset;
	    tmp.raycastTarget = false;
	    gameObject.AddComponent<I2.Loc.Localize>();
	    // Removing itself means this setup runs only once per object.
	    DestroyImmediate(this);
	}
}
