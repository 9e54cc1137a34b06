/*
 * Decides when the break box feature is shown and unlocked, and drives the menu element that
 * reveals it. The static checker reads and writes a flag on the BreakBoxData item found in the
 * player inventory. It judges eligibility from a debug pref, ownership of the starter pack, or the
 * number of levels played in the first chapter. BreakBoxRevealer polls the checker every frame
 * until it is pressed. OnPress then sets the flag, unlocks the big break box feature and plays a
 * one-off explosion over the character display before hiding itself.
 */
using System.Collections.Generic;
using UnityEngine;
using SecPlayerPrefs;


public class BreakBoxLockOutChecker
{
    /// <summary>
    /// Filled on the first successful lookup in IsAvailableToUnlock and shared by every caller; it
    /// stays null until then.
    /// </summary>
    private static Chapter FirstChapter;

    public static bool IsLockedOut()
    {
        PlayerInventoryItem breakBoxItem = PlayerInventory.Instance.FindItemByType<BreakBoxData>();
        if (breakBoxItem != null)
        {
            BreakBoxData D = breakBoxItem.ItemType.GetComponent<BreakBoxData>();
            return (D.HasUserUnlockedBreakBox == false);
        }
        // With no BreakBoxData item in the inventory, the feature counts as locked out.
        return true; //disabled 
    }

    public static void SetUserHasUnlockedBreakBoxes()
    {
        //We just need to flag the first time the user opens menu after goodieto launch, try
        PlayerInventoryItem breakBoxItem = PlayerInventory.Instance.FindItemByType<BreakBoxData>();
        if (breakBoxItem != null)
        {
            BreakBoxData D = breakBoxItem.ItemType.GetComponent<BreakBoxData>();
            D.HasUserUnlockedBreakBox = true;
        }
    }

    /// <summary>
    /// The debug pref and starter pack checks return early, so the chapter lookup and its
    /// synchronous data load only happen when both fail.
    /// </summary>
    public static bool IsAvailableToUnlock(GameObject starterPackInventoryItem)
    {
        if (SecurePlayerPrefs.GetInt("AllLevels", 0) != 0)//debug enable all levels
            return true;

        if (PlayerInventory.Instance.HasItem(starterPackInventoryItem))
            return true;

        // Takes the first ChapterList id and that list's first chapter ref; once it resolves, the
        // result is cached, so this load does not repeat.
        if (FirstChapter==null)
        {
            List<UniqueIDRef> ids_chapterLists = DataManager.Instance.GetIDsByType<ChapterList>();
            ChapterList CL = DataManager.Instance.LoadObjectSYNC<ChapterList>(ids_chapterLists[0]);
            PlayerInventoryItem chapterItem = PlayerInventory.Instance.FindItem(CL.chapterRefs[0]);
            FirstChapter = chapterItem.ItemType.GetComponent<Chapter>();
        }

        if (FirstChapter==null)
        {
            return false;
        }
        // Example: 19 levels played returns false, and 20 returns true.
        return FirstChapter.LevelsPlayedInChapter() >= 20;
    }
}

public class BreakBoxRevealer : MonoBehaviour
{
    CanvasGroup canvasGroup;
    public UniqueIDRef bigBreakBoxDataRef;
    public GameObject StarterPack;
    public GameObject Camera3DCharacterDisplay;
    public GameObject ExplosionPrefab;
    public GameObject CharacterRenderImage;

    bool IsDone;

    // Use this for initialization
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;

        Camera3DCharacterDisplay.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Once OnPress succeeds, IsDone stops all polling; until then, the panel stays active only
        // while the user is still locked out.
        if (!IsDone)
        {
            if (BreakBoxLockOutChecker.IsAvailableToUnlock(StarterPack))
            {
                // The activeSelf check makes the reveal animation start once, rather than every
                // frame.
                if (Camera3DCharacterDisplay.activeSelf == false)
                {
                    canvasGroup.alpha = 1;
                    canvasGroup.blocksRaycasts = true;
                    Camera3DCharacterDisplay.SetActive(true);
                    Camera3DCharacterDisplay.GetComponentInChildren<Animator>().SetInteger("BreakBoxReveal", 1);
                }
            }

            bool lockedOut = BreakBoxLockOutChecker.IsLockedOut();

            if (lockedOut==false)
            {
                Camera3DCharacterDisplay.SetActive(false);
                CharacterRenderImage.SetActive(false);
            }
            // Deactivating this GameObject also stops Update, so once the feature is unlocked the
            // panel stays hidden.
            gameObject.SetActive(lockedOut);
        }
    }

    public void OnPress()
    {
        if (BreakBoxLockOutChecker.IsAvailableToUnlock(StarterPack))
        {
            UnityEngine.Debug.Log("SetUserHasUnlockedBreakBoxes");

            // Set first so that the Update polling cannot act on this panel again.
            IsDone = true;

            GetComponentInParent<MenuManager>().ShowBreakBoxIntroPopup();
            BreakBoxLockOutChecker.SetUserHasUnlockedBreakBoxes();

            PlayerInventoryItem bigBreakBoxData = PlayerInventory.Instance.FindItem(bigBreakBoxDataRef);
            bigBreakBoxData.ItemType.GetComponent<BigBreakBoxData>().FeatureUnlocked();

            //visual but nothing effected, this is a fake explode that is not run off a despawns list
            GameObject goRobot = Camera3DCharacterDisplay.GetComponentInChildren<Animator>().gameObject;

            goRobot.SetActive(false);

            // Instantiated directly rather than taken from the particle pool, so pooler use is
            // switched off. It is placed 6 units further along z from the robot's spot and given
            // the robot's layer, so it shows where the robot was.
            GameObject go_explodeVisual = GameObject.Instantiate(ExplosionPrefab);
            go_explodeVisual.GetComponent<PSDespawnOnDone>().UsingParticlePooler = false;
            go_explodeVisual.transform.SetParent(goRobot.transform.parent);
            go_explodeVisual.transform.localPosition = goRobot.transform.localPosition + new Vector3(0, 0, 6);
            go_explodeVisual.SetAllLayers(goRobot.layer);

            canvasGroup.alpha = 0;

            // Moves the render image one level up the hierarchy and turns off its raycast target,
            // so it no longer catches taps.
            CharacterRenderImage.transform.SetParent(CharacterRenderImage.transform.parent.parent);
            CharacterRenderImage.GetComponent<UnityEngine.UI.RawImage>().raycastTarget = false;

            canvasGroup.blocksRaycasts = false;

            gameObject.SetActive(false);
        }
        else
        {
            Debug.Log("SetUserHasUnlockedBreakBoxes should never happen???");
        }
    }

}
