/*
 * Turns its object around the back axis at speed degrees per unscaled second.
 */
using UnityEngine;
using UnityEngine.UI;

public class Spin : MonoBehaviour
{
    public float speed;

    void OnEnable()
    {
        transform.rotation = Quaternion.identity;
    }

    void LateUpdate()
    {
        transform.Rotate(Vector3.back, speed * Time.unscaledDeltaTime);
    }
}
