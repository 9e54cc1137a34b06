/*
 * Base for HUD goal bars. It stores the goal and throbs on updates below it. Trigger bursts once,
 * hides HUD controls and cancels shooting.
 */
using UnityEngine;

public abstract class GoalBar : MonoBehaviour
{
	public Shake shaker;
	public int maxStrength;
	public int maxSpeed;

	public GameObject burstEffect;
	public AudioClip burstSound;

	int goalAmount;

	public virtual void SetGoal(int goal)
	{
		goalAmount = goal;
	}

	public virtual void SetAmount(int amount)
	{
		// Amount 30 of goal 60 gives 0.5 and throbs; 60 or more clamps to 1 and does not throb.
		float percent = amount / (float)goalAmount;
		percent = Mathf.Clamp(percent, 0f, 1f);

		if (percent < 1)
		{
			GetComponent<Animator>().SetTrigger("Throb");
		}
	}

	public void Trigger()
	{
		// The burst effect's active state doubles as the triggered flag, so repeated calls do
		// nothing.
		if (!burstEffect.activeSelf)
		{
			AudioManager.Instance.PlaySound(burstSound);
			burstEffect.SetActive(true);

			// Zero strength and speed stop the shake.
			shaker.strength = 0;
			shaker.speed = 0;

			var hud = GetComponentInParent<HUD>();

			// Without a parent HUD, only the control hiding is skipped; shooting is still
			// cancelled.
			if (hud != null)
			{
				hud.ShowWind(false);
				hud.ShowCamera(false);
				hud.ShowCrew(false);
				hud.ShowPause(false);

				hud.slingAnimator.SetBool("Out", true);
			}

			Manager.Instance.CancelShooting();
		}
	}

	public bool Triggered()
	{
		return burstEffect.activeSelf;
	}

	public void StopParticles()
	{
		burstEffect.GetComponentInChildren<ParticleSystem>().Stop();
	}
}
