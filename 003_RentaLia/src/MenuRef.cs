/*
 * Stores a menu name on a GameObject for other code to read.
 */
using UnityEngine;

public class MenuRef : MonoBehaviour
{
    public string menuName;
}
