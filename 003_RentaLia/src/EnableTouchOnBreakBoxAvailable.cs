/*
 * At Start only, greys this Image and disables its raycasts if break boxes are locked out.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableTouchOnBreakBoxAvailable : MonoBehaviour
{
    void Start()
    {
        Image img = GetComponent<Image>();
        if ( img && BreakBoxLockOutChecker.IsLockedOut() )
        {
            img.raycastTarget = false;
            img.color         = Color.grey;
        }
    }
}
