/*
 * Floats a UI Text from a start to an end anchored position while fading it out, then destroys its
 * own GameObject. Init fetches the components and must run before Update uses them. Timing runs on
 * unscaled time, so the text keeps moving while the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedText : MonoBehaviour {

	private Text t;
	private RectTransform rectT;
	private float movementDuration;
	private float fadeDuration;
	private Vector3 startPos;
	private Vector3 endPos;
	private Color startColor;
	private Color endColor;

	private float timeAlive = 0;

	// Use this for initialization
	public void Init(float movementDuration, float fadeDuration, Vector3 startPos, Vector3 endPos, Font font, string text, Color color, Transform hud) {
		t = GetComponent<Text> ();
		rectT = GetComponent<RectTransform> ();
		this.movementDuration = movementDuration;
		this.fadeDuration = fadeDuration;
		this.startPos = startPos;
		this.endPos = endPos;
		this.startColor = color;
		this.endColor = new Color (color.r, color.g, color.b, 0);

		t.text = text;
		t.font = font;

		timeAlive = 0;

		rectT.SetParent (hud);
		rectT.anchoredPosition = startPos;
	}

	// Update is called once per frame
	void Update () {
		timeAlive += Time.unscaledDeltaTime;

		rectT.anchoredPosition = Vector3.Lerp (startPos, endPos, timeAlive / movementDuration);
		t.color = Color.Lerp (startColor, endColor, timeAlive / fadeDuration);

		// Lerp clamps past 1, so whichever duration is shorter holds its end state until the
		// longer one has also elapsed.
		if (movementDuration <= timeAlive && fadeDuration <= timeAlive) {
			Destroy (this.gameObject);
		}
	}
}
