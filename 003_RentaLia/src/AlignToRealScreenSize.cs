using UnityEngine;

/// <summary>
/// Reparents this element under a new zero-size holder anchored at the parent's top-right corner,
/// then offsets the holder by half of two values from UISafeAreaResizer.ComputeInfos times the
/// canvas scale.
/// </summary>
public class AlignToRealScreenSize : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// sometimes you have to resize the template

		// this lets you fix that, looking at the rect
		// is not the "RealScreen" rect

		go = new GameObject (this.gameObject.name);
		r = go.AddComponent<RectTransform> ();

		float w, h, n, x;
		Vector2 safe;
		float scale;
		UISafeAreaResizer.ComputeInfos (GetComponentInParent<Canvas> (), GetComponentInParent<UnityEngine.UI.CanvasScaler> (), out w, out h, out n, out x, out safe, out scale);

		go.transform.SetParent(this.transform.parent,false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		r.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,0f);
		r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,0f);
		r.anchorMin = new Vector2(1f, 1f);
		r.anchorMax = new Vector2(1f, 1f);
		r.offsetMin = r.offsetMax = new Vector2 (0, 0);

		// DirX and DirY pick the sign per axis, so -1 flips the offset to the other direction
		// along that axis.
		r.anchoredPosition = new Vector2 (DirX*n / 2f, DirY*x / 2f) * scale;

		// Must come after the holder is placed, because the element's anchoredPosition is zeroed
		// next relative to the holder, not the old parent.
		this.gameObject.transform.SetParent (go.transform);

		RectTransform actual = this.GetComponent<RectTransform> ();

		actual.anchoredPosition = Vector2.zero;
	}

	private GameObject go;
	private RectTransform r;

	public float DirX = 1;
	public float DirY = 1;

	// Update is called once per frame
	void Update () {
		
	}
}
