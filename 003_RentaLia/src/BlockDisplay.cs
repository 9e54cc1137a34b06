using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Manages the image and animation of a transitioning block image
public class BlockDisplay : MonoBehaviour
{
	public AutoImage outImage;
	public AutoImage inImage;

	// Sets the given image into the display, and animates its transition
	public void SetImage(Sprite sprite)
	{
		// Set the inImage into outImage
		outImage.SetSprite(inImage.Image.sprite);
		// Copy the tint too so the outgoing image looks unchanged while it animates out.
		outImage.Image.color = inImage.Image.color;

		// Set the new image to inImage
		inImage.SetSprite(sprite);

		// Needs an Animator on this object with a "Transition" trigger.
		GetComponent<Animator>().SetTrigger("Transition");
	}

	public void Clean()
	{
		outImage.Image.sprite = null;
		inImage.Image.sprite = null;
	}
}
