using UnityEngine;

public class Shake : MonoBehaviour {
	public float strength;
	public float speed;

	private float time;

	Vector2 position;
	// Use this for initialization
	void Start () {
		// The rest position is read once, and each frame's noise offset is added to it.
		position = this.RectTransform ().anchoredPosition;
	}
	
	// Update is called once per frame
	void Update () {
		time += speed * Time.deltaTime;
		// Perlin noise stays roughly within 0 to 1, so each axis moves between 0 and strength.
		this.RectTransform ().anchoredPosition = position + (new Vector2 (Mathf.PerlinNoise (time, 0.0f), Mathf.PerlinNoise (0.0f, time)) * strength);

		if (time > float.MaxValue / 2) {
			time = 0;
		}
	}
}
