/*
 * Dismissing triggers the Out animation; OnPopupOut then destroys the popup object.
 */
using UnityEngine;

public class WatchAdFailPopup : MonoBehaviour
{
    public void DismissPopup() {
        GetComponent<Animator>().SetTrigger("Out");
    }

    public void OnPopupOut() {
        Destroy(this.gameObject);
    }
}
