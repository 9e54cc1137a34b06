/*
 * Holds the icon and image sprites loaded for a player block.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BlockImages : MonoBehaviour
{
	public Sprite icon;
	public Sprite image;
}
