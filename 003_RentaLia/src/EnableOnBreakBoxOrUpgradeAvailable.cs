/*
 * Toggles this object's Image every frame to the combined result of the character upgrade check,
 * the environment upgrade check and a break box test.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableOnBreakBoxOrUpgradeAvailable : MonoBehaviour
{
    Image img;

    void Start()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        if ( img )
        {
            img.enabled = IsAvailable;
        }
    }

    public static bool IsAvailable
    {
        get
        {
            // Needs no lockout and a total above zero.
            bool knob = !BreakBoxLockOutChecker.IsLockedOut() && BreakBoxCurrency.GetTotalBreakBoxes() > 0;

            return EnableOnCharacterUpgradeAvailable.IsCharacterUpgradeAvailable || EnableOnOtherUpgradeAvailable.IsEnvUpgradeAvailable || knob;
        }
    }
}
