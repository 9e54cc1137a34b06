/*
 * Game-over popup. It picks a sprite by game mode, shows the retry energy cost and plays lose
 * music. Retry pays energy through HUD.PlayLevel before cleaning up and restarting, and Quit
 * returns to level select.
 */
using UnityEngine;
using TMPro;

public class GameOver : MonoBehaviour
{
	public AutoImage image;
	public Sprite cleanSlateImage;
	public Sprite evictionImage;
	public AudioClip loseMusic;
    public AudioClip loseMusicLoop;
    public TextMeshProUGUI retryEnergyLabel;

	void Start()
	{
		// Exact type comparison: a subclass of either mode keeps the prefab's default sprite.
		if(Manager.Instance.gameMode.GetType() == typeof(GameLevelModeCleanSlate))
		{
			image.SetSprite(cleanSlateImage);
		}
		else if(Manager.Instance.gameMode.GetType() == typeof(GameLevelModeEviction))
		{
			image.SetSprite(evictionImage);
		}
        retryEnergyLabel.text = Manager.Instance.levelData.levelDataObject.GetEnergyCost().ToString();

        AudioManager.Instance.PlayMusic(loseMusicLoop);
        AudioManager.Instance.PlayMusicOnce(loseMusic);
    }

	public void Retry()
	{
        // The restart runs only in the success callback, after PlayLevel found enough energy and
        // its effect finished; the done callback does nothing here.
        GetComponentInParent<HUD>().PlayLevel(Manager.Instance.levelData.levelDataObject, transform, () =>
        {
            GetComponentInParent<HUD>().Clean();
            Manager.Instance.RestartGame();
        },
        () => { },
        transform.Find("Buttons/Replay/Energy/Icon").RectTransform());
        
	}

	public void Quit()
	{
        GetComponentInParent<HUD>().Clean();
        // The menu parameters and starting menu are set before QuitGame so the menu opens on Level
        // Select for the current chapter.
        MenuManager.menuParameters = new object[] { Chapter.CurrentChapter };
        MenuManager.startingMenu = "Level Select";
        Manager.Instance.QuitGame(true);
    }
}
