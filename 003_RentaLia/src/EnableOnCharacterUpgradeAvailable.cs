/*
 * Drives an Image's visibility from a static check that scans every throwable the player owns for
 * an affordable next upgrade. Start caches the Image, and Update sets enabled from the property
 * each frame; a missing Image leaves Update doing nothing. The property first requires
 * UpgradeTutorial.Active(true). Then, for each owned, non-guest, unlocked throwable, it checks the
 * power, luck and special tracks in that order, returning true at the first price that CanPurchase
 * accepts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableOnCharacterUpgradeAvailable : MonoBehaviour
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
            img.enabled = IsCharacterUpgradeAvailable;
        }
    }

    public static bool IsCharacterUpgradeAvailable
    {
        get
        {
            // Returns false before any scan when the tutorial gate fails.
            if ( !UpgradeTutorial.Active( true ) )
            {
                return false;
            }

            var playerThrowables = DataManager.Instance.GetIDsByType<PlayerThrowable>();
            foreach ( UniqueIDRef playerThrowableID in playerThrowables )
            {
                PlayerInventoryItem playerThrowable = PlayerInventory.Instance.FindItem( playerThrowableID );
                // IDs of throwable types the player has no inventory item for are skipped.
                if ( playerThrowable != null )
                {
                    PlayerThrowable playerThrowableScript = playerThrowable.ItemType.GetComponent<PlayerThrowable>();

                    if ( !playerThrowableScript.isGuestBall && playerThrowableScript.IsUnlocked )
                    {
                        Price price;

                        // The upgrade count indexes the next price; a count equal to the array
                        // length means that track is maxed and is skipped, e.g. 3 upgrades with 3
                        // prices.
                        if ( playerThrowableScript.powerUpgrades >= 0 && playerThrowableScript.powerUpgrades < playerThrowableScript.upgradesData.powerUpgradePrices.Length )
                        {
                            price = playerThrowableScript.upgradesData.powerUpgradePrices[ playerThrowableScript.powerUpgrades ];
                            if ( price.CanPurchase() )
                            {
                                return true;
                            }
                        }

                        if ( playerThrowableScript.luckUpgrades >= 0 && playerThrowableScript.luckUpgrades < playerThrowableScript.upgradesData.luckUpgradePrices.Length )
                        {
                            price = playerThrowableScript.upgradesData.luckUpgradePrices[ playerThrowableScript.luckUpgrades ];
                            if ( price.CanPurchase() )
                            {
                                return true;
                            }
                        }

                        if ( playerThrowableScript.specialUpgrades >= 0 && playerThrowableScript.specialUpgrades < playerThrowableScript.upgradesData.specialUpgradePrices.Length )
                        {
                            price = playerThrowableScript.upgradesData.specialUpgradePrices[ playerThrowableScript.specialUpgrades ];
                            if ( price.CanPurchase() )
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached only when no track of any qualifying throwable is affordable.
            return false;
        }
    }
}
