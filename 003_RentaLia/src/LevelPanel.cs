using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One level in Level Select: its number, energy cost and earned stars. A level the player does not
/// own is locked unless the "AllLevels" pref is set; an unavailable level is always locked.
/// </summary>
public class LevelPanel : MonoBehaviour
{
    public TextMeshProUGUI levelNumber;
    public TextMeshProUGUI energyCost;
    public Image[] stars;
    public SquishButton playButton;
    public GameObject[] lockedObjects;
    public GameObject[] unlockedObjects;

    LevelDataObject level;
    LevelSelect levelSelect;

    public void Init(int number, LevelDataObject levelData, LevelSelect menu)
    {
        level = levelData;
        levelSelect = menu;
        levelNumber.text = number.ToString();
        energyCost.text = level.GetEnergyCost().ToString();

        // The inventory copy holds the saved stars.
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(level.gameObject);
        int earned = item != null ? item.ItemType.GetComponent<LevelDataObject>().starsEarned : 0;
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < earned);
        }

        bool locked = Locked();
        playButton.enabled = !locked;
        foreach (GameObject obj in lockedObjects)
        {
            obj.SetActive(locked);
        }
        foreach (GameObject obj in unlockedObjects)
        {
            obj.SetActive(!locked);
        }
    }

    public bool Locked()
    {
        return level.Unavailable || (!PlayerInventory.Instance.HasItem(level.gameObject) &&
            SecPlayerPrefs.SecurePlayerPrefs.GetInt("AllLevels", 0) == 0);
    }

    public void Play()
    {
        if (!Locked())
        {
            levelSelect.PlayLevel(level);
        }
    }
}
