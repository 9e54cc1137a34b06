using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class ChapterTheme : ScriptableObject
{
    [UniqueIDRefFilter(typeof(Chapter))]
    public List<UniqueIDRef> chapterRefs; // List of chapters this theme is good for, 1 to 1 now

    public AudioClip ambiantSound; // The sound to play when the level starts, some ambiant effect, waves, birds, wind.
    public AudioClip levelMusic;  // the music to play when the level starts

    // Each wind variation needs visual character when the player is doing vendettas. This allows us the define the seasonal wind that matches the chapter.
    [Serializable]
    public struct WindGfx
    {
        public WindTemplate windTemplate;
        public GameObject windPrefab;
    }
    /// <summary>
    /// Pairs each wind template with the prefab that gives it its look. It starts empty so reading
    /// code sees an empty list rather than null.
    /// </summary>
    public List<WindGfx> WindGfxMapping = new List<WindGfx>();
    // sky background image
    [UniqueIDRefFilter(typeof(SkyCylinderConfig))]
    public List<UniqueIDRef> BGImages = new List<UniqueIDRef>();

	public string themeAssetBundle;
}
