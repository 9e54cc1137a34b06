using UnityEngine;

/// <summary>
/// Responsive resizing for environment content
/// </summary>
[ExecuteInEditMode]
public class ContentScaler : MonoBehaviour
{
  /// <summary>
  /// The expected height of the panel to be fully scaled
  /// </summary>
  public float rectHeight;

  void Start()
  {
    Scale();
  }

  void Scale()
  {
    // Eg canvas height 1920 / rectHeight 1080 = 1.78f
    float currentHeight = this.RectTransform().rect.height;
    float ratio = currentHeight / rectHeight;

    // Scale all elements down by the ratio
    foreach (Transform t in transform)
    {
      // Capped at 1 so children only shrink, and z stays 1. A height of 540 against a rectHeight
      // of 1080 gives 0.5.
      t.localScale = (Vector3)(Vector2.one * Mathf.Min(1.0f, ratio)) + Vector3.forward;
    }
  }
}
