/*
 * Swaps menu prefabs under this transform. ChangeMenu starts WaitLoadPrefab, which blocks touches
 * and waits for the prefab, taken from the static menuPrefabs cache or loaded directly while no
 * cache exists. It then parks the old menu off screen, instantiates and initialises the new
 * MenuState, and fires the animator's "Transition" trigger. MenuTransitionDone later destroys the
 * parked menu, lifts the touch block and raises onMenuIn. Static current and previous names and
 * parameters outlive this object, so ChangeToPreviousMenu can reopen the last menu after a scene
 * reload. menuNames and menuRefIDs are parallel lists matched by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

#pragma warning disable 0618

[ExecuteInEditMode]
public class MenuStateMachine : MonoBehaviour
{
    public TextMeshProUGUI menuTitle;
    public Animator rightSideAnimator;
    public MenuState currentMenu;

    public List<string> menuNames;
    public List<UniqueIDRef> menuRefIDs;

    /// <summary>
    /// Static, so it survives scene reloads. OnDestroy copies the current menu here when
    /// RememberCurrentMenu is true.
    /// </summary>
    private static string previousMenuName;
    private static object[] previousParameters;
    /// <summary>
    /// Set false to skip remembering the menu on one destroy; OnDestroy sets it back to true.
    /// </summary>
    public static bool RememberCurrentMenu = true;
    private static string currentMenuName;
    private static object[] currentParameters;

    public UnityAction onMenuIn;

    public AudioClip openSound;
    public AudioClip closeSound;

    /// <summary>
    /// Shared by every instance and scene. It stays null until a full preload finishes.
    /// </summary>
    public static Dictionary<string, GameObject> menuPrefabs;

    void Start()
    {
        StartCoroutine(PreloadPrefabs());
    }

    void OnDestroy()
    {
        if (RememberCurrentMenu)
        {
            previousMenuName = currentMenuName;
            previousParameters = currentParameters;
        }

        RememberCurrentMenu = true;
        currentMenuName = null;
        currentParameters = null;
    }

    /// <summary>
    /// Runs only while no cache exists and loads the menus one after another.
    /// </summary>
    IEnumerator PreloadPrefabs()
    {
        if (menuPrefabs == null)
        {
            var prefabs = new Dictionary<string, GameObject>();
            for (int iMenu = 0; iMenu < menuNames.Count; iMenu++)
            {
                var request = DataManager.Instance.LoadObject(menuRefIDs[iMenu], false);
                yield return request;

                prefabs[menuNames[iMenu]] = (GameObject)request.Obj;
            }
            // Published only once complete, so a preload cut short by a reload leaves no partial
            // cache behind.
            menuPrefabs = prefabs;
        }
    }

    /// <summary>
    /// True only while no menu is open, as after Close.
    /// </summary>
    public bool CanTouchThrough
    {
        get
        {
            return currentMenu == null;
        }
    }

    UniqueIDRef GetRefID(string menuName)
    {
        int index = menuNames.IndexOf(menuName);
        // The name must be in menuNames; otherwise IndexOf gives -1 and the list indexer throws.
        return menuRefIDs[index];
    }

    public void ChangeMenu(string newMenuName, bool attemptStateRestoration = false, Coroutine menuCoroutine = null, params object[] parameters)
    {
        ChangePrefab(newMenuName, attemptStateRestoration, menuCoroutine, parameters);
    }

    void ChangePrefab(string newMenuName, bool attemptStateRestoration, Coroutine menuCoroutine, params object[] parameters)
    {
        StartCoroutine(WaitLoadPrefab(newMenuName, attemptStateRestoration, menuCoroutine, parameters));
    }

    IEnumerator WaitLoadPrefab(string newMenuName, bool attemptStateRestoration, Coroutine menuCoroutine, params object[] parameters)
    {
        // Touches stay blocked under the "Menu Transition" key until MenuTransitionDone.
        GetComponentInParent<TouchScreen>().Screen(true, "Menu Transition");
        yield return null;

        DataManager.LoadObjectRequest request = null;

        if (!string.IsNullOrEmpty(newMenuName))
        {
            if (menuPrefabs == null)
            {
                request = DataManager.Instance.LoadObject(GetRefID(newMenuName), false);
            }
            else
            {
                // menuPrefabs is only ever assigned complete, so this passes at once for any name
                // listed in menuNames.
                while (!menuPrefabs.ContainsKey(newMenuName))
                {
                    yield return null;
                }
            }
        }

        // Waits for the caller's coroutine first. A null coroutine or request only waits one
        // frame.
        yield return menuCoroutine;
        yield return request;
         
        // The old menu moves into a new "Menu Out" group pushed 2048 units down. It stays a child
        // there until MenuTransitionDone destroys child 0.
        if (currentMenu != null)
        {
            GameObject group = new GameObject();
            group.AddComponent<RectTransform>();
            group.transform.SetParent(transform);
            group.transform.localPosition = Vector3.zero;
            group.transform.localScale = Vector3.one;

            currentMenu.gameObject.transform.SetParent(group.transform);
            currentMenu.OnMenuOut();
            currentMenu = null;
            group.transform.localPosition = Vector3.down * 2048;
            group.name = "Menu Out";
        }
        
        // The cache is preferred. Close passes an empty name, so neither branch runs and
        // currentMenu stays null.
        if(menuPrefabs != null && !string.IsNullOrEmpty(newMenuName))
            LoadedPrefab(Instantiate(menuPrefabs[newMenuName], transform, false), attemptStateRestoration, parameters);
        else if(request != null)
            LoadedPrefab(Instantiate((GameObject)request.Obj, transform, false), attemptStateRestoration, parameters);

        var animator = GetComponent<Animator>();
        animator.SetTrigger("Transition");

        // At speed 0, as during MenuManager's startup freeze, the animator stays frozen. Otherwise
        // it pauses two frames after the trigger and then resumes.
        if (animator.speed == 1)
        {
            animator.speed = 0;
            yield return null;
            yield return null;
            animator.speed = 1;
        }

        // Previous is updated only when a current name exists. Open A, then B: previous becomes A.
        // Close sets current to empty. Opening C then keeps previous as B.
        if (!string.IsNullOrEmpty(currentMenuName))
        {
            previousMenuName = currentMenuName;
            previousParameters = currentParameters;
        }
        currentParameters = parameters;
        currentMenuName = newMenuName;

        Debug.Log("current menu name = " + currentMenuName);
    }

    public void MenuTransitionDone()
    {
        // Child 0 is the parked group, so it is removed only when a newer child exists.
        if (transform.childCount > 1)
        {
            Destroy(transform.GetChild(0).gameObject);
        }

        GetComponentInParent<TouchScreen>().Screen(false, "Menu Transition");

        if (onMenuIn != null)
        {
            onMenuIn();
        }
    }

    void LoadedPrefab(GameObject obj, bool attemptStateRestoration, params object[] parameters)
    {
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        // Stripping "(Clone)" lets name checks such as MenuManager's "Level Select" test see the
        // prefab name.
        obj.name = obj.name.Replace("(Clone)", string.Empty);

        currentMenu = obj.GetComponent<MenuState>();
        // The prefab must carry both MenuState and LocalizeTerm. The title is the upper-cased
        // translation of the term.
        menuTitle.text = I2.Loc.LocalizationManager.GetTermTranslation(currentMenu.GetComponent<LocalizeTerm>().term).ToUpper();

        currentMenu.Init(this, attemptStateRestoration, parameters);

        rightSideAnimator.SetBool("In", currentMenu.rightPanel);

        AudioManager.Instance.PlaySound(closeSound);
        AudioManager.Instance.PlaySound(openSound);

        // Releases the hold MenuManager.Start placed, on every load.
        SceneLoader.Instance.HoldLoad(false, "Menu In");
    }

    public void Close()
    {
        // An empty name unloads the current menu without opening another.
        ChangePrefab(string.Empty, false, null);
    }

    public void ShadeClicked()
    {
        if (currentMenu != null)
        {
            currentMenu.Close();
        }
    }

    public bool Transitioning()
    {
        return GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Transition");
    }

    public void BackButton()
    {
        currentMenu.Back();
    }

    public bool ChangeToPreviousMenu()
    {
        if (!string.IsNullOrEmpty(previousMenuName))
        {
            // Reopens with state restoration requested, passing the parameters saved with that
            // menu.
            ChangeMenu(previousMenuName, true, null, previousParameters);
            return true;
        }

        return false;
    }
}
