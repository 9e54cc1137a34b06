/*
 * Writes Application.version and BuildVersionSystem.VersionSVN into this object's TextMeshPro
 * text.
 */
using TMPro;
using UnityEngine;

public class UITextToGameVersion : MonoBehaviour
{
    void Start()
    {
        GetComponent<TextMeshProUGUI>().text = $"{Application.version}.{BuildVersionSystem.VersionSVN}";
    }
    void Update()
    {
    }
}
