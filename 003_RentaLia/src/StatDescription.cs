using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Data structure for description of a stat (left panel)
/// </summary>
public class StatDescription : MonoBehaviour
{
  /// <summary>
  /// Upgrade Name
  /// </summary>
  public TextMeshProUGUI titleLabel;

  /// <summary>
  /// Icon (Explosion, Lightning, Shield, Heart, Regeneration)
  /// </summary>
  public Image statIcon;

  /// <summary>
  /// Extended description
  /// </summary>
  public TextMeshProUGUI destriptionLabel;

  /// <summary>
  /// Upgrade Price
  /// </summary>
  public TextMeshProUGUI priceLabel;

  /// <summary>
  /// Coin or Card
  /// </summary>
  public AutoImage priceIcon;
}
