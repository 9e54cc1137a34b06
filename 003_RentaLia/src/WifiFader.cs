using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WifiFader : MonoBehaviour {

    Image img;
	// Use this for initialization
	void Start () {
        img = GetComponent<Image>();	

        // Fades to a quarter alpha and back forever; only visibility is toggled below.
        img.DOFade(.25f, 1.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuart);
	}
	
	// Update is called once per frame
	void Update () {
        // Skips the check until the server instance exists.
        if (WCGameServer.Instance)
        {
            img.enabled = !WCGameServer.Instance.IsTimeStateOk;
        }
	}
}
