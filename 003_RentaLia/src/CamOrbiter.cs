/*
 * Spins the camera around its target's vertical axis from horizontal mouse drags, keeping a fixed
 * distance and letting the spin coast to a stop. All motion uses unscaled time, so it keeps
 * working when time is scaled. SaveCamState records the yaw and the RestoreRotation coroutine
 * eases back to it, during which Update ignores input and momentum. Enabling the component ignores
 * input until the mouse button is next released.
 */
using System.Collections;

using UnityEngine;

public class CamOrbiter : MonoBehaviour
{
    public Camera cam;

	Vector2 lastMousePt;

    public Transform target;
    public float RotationSpeed = 100;    //I might have to readust the sentivity later - there seems to be inconsistency in the camera spin motion speeds between platforms...
    public float OrbitSpeed = 50;
    private float SpinMomentum = 0;

    Vector3 initialRotation;
    public float DesiredMoonDistance = -1.0f;

    bool restoreRotation;
    bool restoring;

    /// <summary>
    /// Set on enable and cleared on the next mouse release, so a press already held when the
    /// orbiter turns on does not spin the camera.
    /// </summary>
    bool enablingFlag = false;

    void Start()
    {
        if (!cam)
        {
            cam = GetComponent<Camera>();
        }
    }

    void OnEnable()
    {
        // eat rotation from mouse down
        enablingFlag = true;
    }

    /// <summary>
    /// Ends any running shake, counting it as completed, before recording the rotation that
    /// RestoreRotation returns to.
    /// </summary>
    public void SaveCamState()
    {
        GetComponent<CamShaker>().EndShake(true);
        initialRotation = transform.rotation.eulerAngles;
    }

    public IEnumerator RestoreRotation()
    {
        restoring = true;
        SpinMomentum = 0;
        float velAng = 0;
        // Eases the yaw with SmoothDampAngle until it is within one degree, then snaps the
        // remaining difference so it ends exactly on the saved angle.
        while (Mathf.Abs( Mathf.DeltaAngle(transform.rotation.eulerAngles.y, initialRotation.y)) > 1)
        {
            float newAng = Mathf.SmoothDampAngle(transform.rotation.eulerAngles.y, initialRotation.y, ref velAng, .3f, float.PositiveInfinity, Time.unscaledDeltaTime);
            transform.RotateAround(target.position, Vector3.up, newAng - transform.rotation.eulerAngles.y);
            yield return null;
        }

        float difAng = initialRotation.y - transform.rotation.eulerAngles.y;
        transform.RotateAround(target.position, Vector3.up, difAng);
        restoring = false;
    }

	void Update()
	{
        if (Input.GetMouseButtonUp(0))
        {
            enablingFlag = false;
        }
        if (restoring || enablingFlag)
            return;

        if (Input.GetMouseButton(0))
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastMousePt = Input.mousePosition;
            }

            Vector2 diffPt = (Vector2)Input.mousePosition - lastMousePt;
            lastMousePt = Input.mousePosition;

            float mouseScale = 0.01f;
            // Momentum is degrees per second from the drag this frame scaled by DPI: a 10 pixel
            // drag at 160 dpi gives 10*160*0.01 = 16, clamped to ±250.
            SpinMomentum = diffPt.x * Screen.dpi * mouseScale;

            if (Mathf.Abs(SpinMomentum) > 250)
                SpinMomentum = 250 * Mathf.Sign(SpinMomentum);
            
        }

        // Momentum decays toward zero by 50 degrees per second; if a step would overshoot it is
        // set to zero, so the spin never reverses.
        float momentumReduction = Mathf.Sign(SpinMomentum) * 50 * Time.unscaledDeltaTime;
        if (Mathf.Abs(momentumReduction) > Mathf.Abs(SpinMomentum))
        {
            SpinMomentum = 0;
        }
        else
        {
            SpinMomentum -= momentumReduction;
        }

        OrbitSpeed = SpinMomentum;


        if (target)
        {
            // The first distance seen becomes the orbit radius unless a value above zero was
            // already set.
            if (DesiredMoonDistance <= 0)
            {
                DesiredMoonDistance = Vector3.Distance(target.position, transform.position);
            }

            transform.RotateAround(target.position, Vector3.up, OrbitSpeed * Time.unscaledDeltaTime);

            float currentMoonDistance = Vector3.Distance(target.position, transform.position);
            Vector3 lookDir = (transform.position - target.position);

            // Moves the camera along the target-to-camera line to cancel any drift from the
            // desired distance.
            transform.position = transform.position + ((DesiredMoonDistance-currentMoonDistance) * lookDir.normalized);
        }
    }
}
