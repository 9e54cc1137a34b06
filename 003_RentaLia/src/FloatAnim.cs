/*
 * Bobs the object along its local Y in a sine wave around its starting height, with offset
 * shifting the phase, distance the amplitude and speed the rate.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class FloatAnim : MonoBehaviour
{
    private float originalY;
    public float offset;
    public float distance = 0.1f;
    public float speed = 2.0f;
    
    void Start()
    {
        originalY = transform.localPosition.y;
    }

    void Update ()
    {
        transform.localPosition = new Vector3(transform.localPosition.x,originalY + (float) Math.Sin((Time.time + offset) * speed) * distance,transform.localPosition.z);
    }
}
