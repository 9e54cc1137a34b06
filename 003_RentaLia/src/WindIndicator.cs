/*
 * Points a wind arrow and spins it into place. Init works out and stores the arrow's target
 * rotation and then resets the arrow, and TweenToDirection runs SpinVein once to animate the arrow
 * there.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using I2.Loc;

public class WindIndicator : MonoBehaviour {
	public Transform							arrow;
	public TextMeshProUGUI						label;
	public ParticleSystem						particles;
	
	private Quaternion							windDirection;
	private bool								spinFlag;

	public void Init(Vector3 direction, string displayLabel) {
		direction.Normalize();
		if (direction == Vector3.back || direction == Vector3.forward) {
			arrow.Rotate(Vector3.forward, direction == Vector3.back ? 0F : 180F);
		} else {
			// The angle is measured from Vector3.back around z and signed by the cross product: a
			// rightward direction gives an angle of 90 and a cross y of -1, so the result is -90.
			arrow.Rotate(Vector3.forward, Vector3.Angle(Vector3.back, direction) * Mathf.Sign(Vector3.Cross(Vector3.back, direction).y));
		}
		windDirection = arrow.localRotation;
		arrow.localRotation = windDirection;

		// A null or empty label stays blank; any other label is localized and upper-cased.
		label.text = string.IsNullOrEmpty(displayLabel) ? string.Empty : LocalizationManager.GetTermTranslation(displayLabel).ToUpper();
		arrow.localRotation = Quaternion.identity;
	}
	
	public void TweenToDirection() {
		// spinFlag is never cleared, so the arrow spins at most once.
		if (gameObject.activeSelf && !spinFlag) {
			spinFlag = true;
			StartCoroutine(SpinVein());	
		}	
	}
	
	private IEnumerator SpinVein() {
		Quaternion finalRotation = this.windDirection;
		Quaternion currentRotation = Quaternion.identity;
		float speed = 0F;
		float deceleration = 720F;
		float stoppingDisance = speed * speed / (2 * deceleration);
		// Spins three full turns plus the target z angle, for example 1170 degrees for a target of
		// 90; speed starts at zero and is capped at 720.
		float distance = 1080F + (finalRotation.eulerAngles.z - stoppingDisance);
		float timeScale = 2.5F;
		
		while (distance > 0) {
			// Unscaled time keeps the spin going even when Time.timeScale is zero.
			float diff = speed * Time.unscaledDeltaTime * timeScale + 0.5F * (deceleration*2F) * Time.unscaledDeltaTime * Time.unscaledDeltaTime*timeScale;
			speed += (deceleration*2F) * Time.unscaledDeltaTime * timeScale;
			speed = Mathf.Min(speed, deceleration);
			distance -= diff;
			if (distance < 0) {
				diff += distance;
				float time = Mathf.Abs(distance) / speed;
				diff += speed * time - 0.5F * deceleration * time * time;
				speed -= deceleration * time;
			}
			currentRotation.eulerAngles += Vector3.forward * diff;
			arrow.localRotation = currentRotation;
			yield return null;
		}
		
		while (speed > 0) {
			float diff = speed * Time.unscaledDeltaTime * timeScale - 0.5F * deceleration * Time.unscaledDeltaTime * Time.unscaledDeltaTime*timeScale;
			speed -= deceleration * Time.unscaledDeltaTime * timeScale;
			speed = Mathf.Max(speed, 0F);
			currentRotation.eulerAngles += Vector3.forward * diff;
			arrow.localRotation = currentRotation;
			yield return null;
		}
				
		// Snaps to the stored rotation, removing any drift left by the stepping.
		arrow.localRotation = finalRotation;		
	}
	public void WindDone() {
		particles.Stop();
	}	
}
