/*
 * Stores an editable array of per-level values and a single beyond-maximum increment.
 */
using UnityEngine;

public class BallDampenStat : MonoBehaviour
{
    public float[] upgradeValues = { 0.5f, 1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 7f, 9f, 12f, 15, 18f, 22f, 27, 33f, 40f, 40, 40, 40, 40 };
    public float massIncrementBeyondMax = 2;
}
