using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Shows one crew model at a time. The previous model is parked under oldModel for the Switch
/// animation, whose end event SwitchDone destroys it.
/// </summary>
public class CrewImageScene : MonoBehaviour
{
  /// <summary>
  /// Initial time to wait before starting React Timer - also each cycle
  /// </summary>
  public float waitTime = 10.0f;

  /// <summary>
  /// Modelholder
  /// </summary>
  public Transform modelHolder;

  /// <summary>
  /// Old models waiting to be destroy, after animation is done
  /// </summary>
  public Transform oldModel;

  /// <summary>
  /// Current react coroutine
  /// </summary>
  private Coroutine reactCoroutine;

  /// <summary>
  /// Animator of children model (child of holder) to activate particle system
  /// </summary>
  private Animator modelAnimator;



  /// <summary>
  /// Show crew in scene
  /// </summary>
  public void ShowCrew(CharacterModel characterModel)
  {

    // Only the first child is moved out, and it is centred inside oldModel.
    if (modelHolder.childCount > 0)
    {
      Transform t = modelHolder.GetChild(0);
      t.SetParent(oldModel);
      t.localPosition = Vector2.zero;
    }

    // Create Character model through helper method in case of upgrades
    GameObject model = characterModel.GetModel(Vector3.zero, modelHolder);
    model.transform.localPosition = Vector3.zero;
    model.transform.localScale = Vector3.one * 4;
    model.transform.localRotation = Quaternion.identity;
    modelAnimator = model.GetComponent<Animator>();

    modelAnimator.applyRootMotion = true;
    modelAnimator.SetTrigger("Menu Idle");

    // Reset react wait
    StopReactWait();
    // Restarted for every model so each new one waits the full waitTime before its first React.
    reactCoroutine = StartCoroutine(WaitToReact());

    // Switch plays only when there is an old model to animate out.
    if(oldModel.childCount > 0)
    {
      GetComponent<Animator>().SetTrigger("Switch");
    }
  }

  public void Clean()
  {
    // The loop is stopped first so React never fires on the destroyed model.
    StopReactWait();
    modelHolder.DestroyChildren();
  }

  /// <summary>
  /// Animator exit event callback
  /// </summary>
  public void SwitchDone()
  {
    oldModel.DestroyChildren();
  }

  private void StopReactWait()
  {
    if (reactCoroutine != null)
    {
      StopCoroutine(reactCoroutine);
      reactCoroutine = null;
    }
  }

  /// <summary>
  /// Callback loop wait for react coroutine
  /// </summary>
  private IEnumerator WaitToReact()
  {
    while (true)
    {
      yield return new WaitForSeconds(waitTime);

      modelAnimator.SetTrigger("React");
    }
  }

  /// <summary>
  /// Callback from upgrade animation
  /// </summary>
  public void Upgrade(string parameter)
  {
    // parameter is an animator trigger name passed straight to the current model.
    modelAnimator.SetTrigger(parameter);
  }
}
