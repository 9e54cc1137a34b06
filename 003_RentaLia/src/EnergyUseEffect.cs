/*
 * Plays the visual and sound effect of spending energy. Init turns off the scene's
 * GraphicRaycaster, spawns a rising number in the HUD and stretches a two-point line from the HUD
 * energy bolt icon to the target. Every LateUpdate moves the orb along that line by the orbTime
 * fraction. UseEnergy, Burst and EffectDone are public steps, and EffectDone ends the effect by
 * calling the completion callback and destroying this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

[ExecuteInEditMode]
public class EnergyUseEffect : MonoBehaviour
{    
    public AnimatedText text;
    public Font textFont;
    public LineRenderer lineRenderer;
    public GameObject orbObj;
    [Range(0, 1)]
    public float orbTime;
    public GameObject explosionObj;
    public AudioClip lightningSound, burstSound;

    private int energyUsed;
    private UnityAction onEffectComplete;

    public void Init(int energy, Vector3 toPos, Transform hudTrans, UnityAction onComplete)
    {
        FindObjectOfType<GraphicRaycaster>().enabled = false;
        
        energyUsed = energy;
        onEffectComplete = onComplete;

        RectTransform energyIconTrans = (RectTransform)GameObject.Find("Store Buttons").transform.Find("Energy/Backing/Icon/Bolt");
        // The icon is drawn by another camera, so its position goes to screen space through that
        // camera and back to world space through this one, then is made relative to this object.
        Vector3 fromPos = GetComponent<Camera>().ScreenToWorldPoint(energyIconTrans.GetComponentInParent<Camera>().WorldToScreenPoint(energyIconTrans.position));
        fromPos -= transform.position;
        
        AnimatedText textElement = Instantiate(text, hudTrans);
        // The two text points differ only in y, -180 and -110, a 70-unit vertical move at x 400.
        Vector3 textToPos = new Vector3(400, -110, 0);
        Vector3 textFromPos = new Vector3(400, -180, 0);
        textElement.Init(1.2f, 1f, textToPos, textFromPos, textFont, energyUsed.ToString(), Color.black, hudTrans);

        // The target's z is zeroed before it becomes both the line end and the explosion's local
        // position.
        toPos.z = 0;
        Vector3[] positions = { fromPos, toPos };
        lineRenderer.SetPositions(positions);

        explosionObj.transform.localPosition = toPos;

        AudioManager.Instance.PlaySound(lightningSound, 0f);
    }

    public void UseEnergy()
    {
        // Applies the amount Init stored, which stays 0 if Init has not run.
        Energy.AdjustEnergy(energyUsed);
    }

    private void LateUpdate()
    {
        Vector3[] positions = new Vector3[2];
        lineRenderer.GetPositions(positions);
        Vector3 dist = positions[1] - positions[0];
        // For example, with ends (0,0,0) and (10,4,0) and an orbTime of 0.25, the orb sits at
        // (2.5,1,0).
        orbObj.transform.localPosition = positions[0] + dist * orbTime;
    }

    public void Burst()
    {
        AudioManager.Instance.PlaySound(burstSound, 0f);
    }

    public void EffectDone()
    {
        if (onEffectComplete != null)
        {
            onEffectComplete();
        }
        Destroy(gameObject);
    }
}
