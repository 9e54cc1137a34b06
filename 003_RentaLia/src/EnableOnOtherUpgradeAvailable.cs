/*
 * Sets an Image's enabled flag each frame from a static check for an affordable block frequency
 * upgrade. The check returns false unless UpgradeTutorial.Active(true) passes. It then walks the
 * block types the player owns and returns true at the first whose next frequency price CanPurchase
 * accepts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableOnOtherUpgradeAvailable : MonoBehaviour
{
    Image img;

    void Start()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        if ( img )
        {
            img.enabled = IsEnvUpgradeAvailable;
        }
    }

    public static bool IsEnvUpgradeAvailable
    {
        get
        {
            if ( !UpgradeTutorial.Active( true ) )
            {
                return false;
            }

            var playerBlocks = DataManager.Instance.GetIDsByType<PlayerBlock>();
            foreach ( UniqueIDRef playerBlockID in playerBlocks )
            {
                PlayerInventoryItem playerBlock = PlayerInventory.Instance.FindItem( playerBlockID );
                if ( playerBlock != null )
                {
                    PlayerBlock playerBlockScript = playerBlock.ItemType.GetComponent<PlayerBlock>();

                    // A frequency count at or past the price array length marks the track as
                    // maxed, so that block is skipped.
                    if ( playerBlockScript.frequencyUpgrade >= 0 && playerBlockScript.frequencyUpgrade
                        < playerBlockScript.upgradesData.frequencyUpgradePrices.Length )
                    {
                        Price price = playerBlockScript.upgradesData.frequencyUpgradePrices[ playerBlockScript.frequencyUpgrade ];
                        if ( price.CanPurchase() )
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
