using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;
using TMPro;

/// <summary>
/// Scrolling credits with fading images
/// </summary>
public class Credits : MonoBehaviour
{
  /// <summary>
  /// Data structure for display CreditsSection
  /// </summary>
  [System.Serializable]
  public struct CreditsSection
  {
    [LocalizedTerm]
    public string heading;
    [LocalizedTerm]
    public string[] names;
    public Sprite image;
  }

  /// <summary>
  /// Section heading title prefab
  /// </summary>
  public GameObject headingPrefab;

  /// <summary>
  /// Name prefab
  /// </summary>
  public GameObject namePrefab;

  /// <summary>
  /// Heading image prefab
  /// </summary>
  public GameObject fillerImagePrefab;

  /// <summary>
  /// Transform of column container
  /// </summary>
  public Transform creditList;

  /// <summary>
  /// Image fade
  /// </summary>
  public AutoImage image;

  /// <summary>
  /// Space between titles
  /// </summary>
  public float sectionSpacing;

  /// <summary>
  /// Scroll speed
  /// </summary>
  public float speed;

  /// <summary>
  /// Amount of time to display special image
  /// </summary>
  public float imageTime;

  /// <summary>
  /// Amount of time to fade special image
  /// </summary>
  public float fadeTime;

  private float imageTimer;
  private float fadeTimer;
  private int imageIndex;

  /// <summary>
  /// Special images to display
  /// </summary>
  public Sprite[] images;

  /// <summary>
  /// The data for different heading
  /// </summary>
  public CreditsSection[] credits;

  public Image BGImage;

  // Use this for initialization
  void Start()
  {
    image.gameObject.SetActive(false);
    Popuplate();
    // Starting at half the fade puts the first frame at the midpoint, where images[0] is swapped
    // in and then fades in.
    fadeTimer = fadeTime / 2;
  }

  /// <summary>
  /// Stacks items downward from the list origin, each moved by its own prefab height;
  /// sectionSpacing follows every section.
  /// </summary>
  void Popuplate()
  {
    Vector3 pos = Vector3.zero;

    foreach (CreditsSection section in credits)
    {
      // Heading Image
      if (section.image != null)
      {
        GameObject image = Instantiate(fillerImagePrefab, creditList, false);
        image.transform.localPosition = pos;
        image.GetComponent<AutoImage>().SetSprite(section.image);
        pos += Vector3.down * image.RectTransform().rect.height;
      }

      GameObject heading = Instantiate(headingPrefab, creditList, false);
      heading.transform.localPosition = pos;
      // Both headings and names are localisation terms, shown upper-cased.
      heading.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTermTranslation(section.heading).ToUpper();
      pos += Vector3.down * heading.RectTransform().rect.height;

      // Names
      foreach (string name in section.names)
      {
        GameObject nameGO = Instantiate(namePrefab, creditList, false);
        nameGO.transform.localPosition = pos;
        nameGO.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTermTranslation(name).ToUpper();
        pos += Vector3.down * nameGO.RectTransform().rect.height;
      }

      pos += Vector3.down * sectionSpacing;
    }
  }

  void Update()
  {
    float deltaTime = Time.deltaTime;

    if (Input.GetMouseButton(0))
    {
      // Holding a press runs the scroll and the image timers ten times faster.
      deltaTime *= 10;
    }

    // Scroll vertically
    creditList.localPosition += Vector3.up * speed * deltaTime;

    // Show first image
    if(imageTimer > 0)
    {
      imageTimer -= deltaTime;

      // Start fade
      if(imageTimer <= 0)
      {
        imageTimer = 0;
        fadeTimer = fadeTime;
      }
    }
    else if(fadeTimer > 0)
    {
      float originFadeTimer = fadeTimer / fadeTime;

      fadeTimer -= deltaTime;

      // If fade is done, restart timer after going to next image
      if(fadeTimer <= 0)
      {
        imageTimer = imageTime;
      }

      float percent = fadeTimer / fadeTime;

      // sin increase to 100% fade out, image swap at 50%, sin back to 0% fade in
      Color color = image.Image.color;
      color.a = Mathf.Clamp(1 - Mathf.Sin(Mathf.PI * percent), 0, 1);

      image.Image.color = color;

      // Fires once per fade, on the frame percent crosses the midpoint where alpha is near 0. Once
      // the images are used up, it hides the image, stops the cycle and starts the close
      // animation.
      if (originFadeTimer >= 0.5f && percent < 0.5f)
      {
        if(imageIndex >= images.Length)
        {
          image.gameObject.SetActive(false);
          fadeTimer = 0;
          Close();
        }
        else
        {
          image.gameObject.SetActive(true);
          image.SetSprite(images[imageIndex]);
          imageIndex++;
        }
      }
    }

    // Cap image alpha to background alpha
    Color tmpColor = image.Image.color;
    tmpColor.a = Mathf.Min(tmpColor.a, BGImage.color.a);
    image.Image.color = tmpColor;
  }

  #region Animation Control
  /// <summary>
  /// End of credits
  /// </summary>
  public void Close()
  {
    Animator anim = GetComponent<Animator>();
    anim.SetBool("Out", true);
  }

  /// <summary>
  /// Callback for out animation end
  /// </summary>
  public void AnimDone()
  {
    Animator anim = GetComponent<Animator>();
    // Destroys only after Close has set Out, so the same event on other clips does nothing.
    if(anim.GetBool("Out"))
    {
      Destroy(gameObject);
    }
  }

  #endregion
}
