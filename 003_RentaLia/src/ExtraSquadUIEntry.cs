/*
 * Fills one list row with the icon of the throwable that an additional-ball reward refers to, and
 * writes 1 into the label's {0} placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExtraSquadUIEntry : MonoBehaviour {
    public Image icon;
    public TextMeshProUGUI text;

    public void Init(BreakBoxRewardAdditionalBall ball)
    {
        PlayerThrowable thrwableRef = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(ball.throwableRef);
        icon.sprite = thrwableRef.icon;
        text.text = text.text.Replace("{0}", "1");
    }
}
