using UnityEngine;
using I2.Loc;

/// <summary>
/// Simple class to store all data required for creating a specific
/// character model
/// </summary>
public class CrewData : MonoBehaviour
{
  /// <summary>
  /// Crew in game icon
  /// </summary>
  public Sprite icon;

  /// <summary>
  /// Sound played before spawning projectile
  /// </summary>
  public AudioClip selectSound;

  /// <summary>
  /// Get the name for the crew member based on my LocalizeTerm component
  /// </summary>
  public string GetCrewName()
  {
    // Needs a LocalizeTerm on this GameObject. The term is read on each call, so the name follows
    // the current language.
    LocalizeTerm localTerm = GetComponent<LocalizeTerm>();
    return LocalizationManager.GetTermTranslation(localTerm.term, false);
  }
}
