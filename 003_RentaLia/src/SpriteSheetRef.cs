/*
 * Marker attribute for inspector fields, used on QuitGame's popup sprite.
 */
using UnityEngine;

public class SpriteSheetRef : UnityEngine.PropertyAttribute
{
}
