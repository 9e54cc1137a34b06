/*
 * Shows the manager's wind as a number and an arrow every frame.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIWind : MonoBehaviour
{
    public Transform WindArrow;
    public Text WindSpeed;

    /// <summary>
    /// Starts at -99, which a magnitude can never equal, so the first frame always writes the text.
    /// </summary>
    private float lastWindVal = -99f;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        var windDir = getWindDir();
        var wind = windDir.magnitude;
        if (lastWindVal != wind)
        {
            lastWindVal = wind;
            // N1 shows one decimal; 3.46 becomes 3.5.
            WindSpeed.text = wind.ToString("N1");
        }


        // Only the direction matters for the arrow, which aims 100 units along it and keeps its
        // current up.
        windDir.Normalize();
        WindArrow.transform.LookAt(WindArrow.transform.position + windDir * 100, WindArrow.transform.up);
    }

    private Vector3 getWindDir()
    {
        return Manager.Instance.FinalWindVector;
    }

    public void ResetWind()
    {
        Manager.Instance.ResetWind();
    }
}
