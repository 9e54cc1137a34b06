/*
 * Hides its own GameObject as soon as it starts, then ends the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro; 
using System.Collections;
using Object = UnityEngine.Object;

public class UIAssignLevelName : MonoBehaviour
{
    // Use this for initialization
    IEnumerator Start()
    {
        gameObject.SetActive(false);
        yield break;
    }
}
