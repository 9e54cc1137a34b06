/*
 * Lists the textures and base material a SkyCylinder builds from.
 */
using System.Collections.Generic;
using UnityEngine;

[DLCGroupByType]
public class SkyCylinderConfig : MonoBehaviour
{
    public List<Texture2D> Textures = new List<Texture2D>();
    public Material Material;
}
