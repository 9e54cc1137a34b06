/*
 * Component whose only method writes a fixed message to the Unity console.
 */
using UnityEngine;

public class PowerUpDismissOverlay : MonoBehaviour {


    public void test()
    {
        Debug.Log("here");
    }
}
