/*
 * Sizes a UI Image to its sprite's pixel rect multiplied by scale, and switches the Image material
 * between the normal and greyscale assets; SetSprite assigns the sprite and resizes in one call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[AddComponentMenu("UI/AutoImage")]
public class AutoImage : MonoBehaviour
{
    public Material material;
    public Material greyscale;
    [Range(0.0f, 3.0f)]
    public float scale = 1.0f;

    public Image Image
    {
        get
        {
            return GetComponent<Image>();
        }
    }

    //modify the size to keep the image in its original resolution, times the scale
    public void AdjustImage()
    {
        Image image = GetComponent<Image>();
        if (image != null && image.sprite != null)
        {
            Sprite sprite = image.sprite;
            RectTransform rectTransform = image.RectTransform();
            // For a 128x64 sprite and scale 1.5, sizeDelta becomes 192x96; with no sprite the size
            // is left alone.
            rectTransform.sizeDelta = sprite.rect.size * scale;
        }
    }

    public void SetSprite(Sprite sprite)
    {
        Image.sprite = sprite;
        this.AdjustImage();
    }

    public void SetGreyscale(bool grey)
    {
        Image.material = grey ? this.greyscale : this.material;
    }
}
