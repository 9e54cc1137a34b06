/*
 * Shows AudioManager's music and sound flags through two indicator objects. Every get or set of
 * Music and Sound also refreshes its indicator.
 */
using UnityEngine;

public class Options : MonoBehaviour
{
    public GameObject musicOn;
    public GameObject soundOn;

    public bool Music
    {
        get
        {
            musicOn.SetActive(AudioManager.Instance.MusicOn);
            return AudioManager.Instance.MusicOn;
        }

        set
        {
            AudioManager.Instance.MusicOn = value;
            musicOn.SetActive(AudioManager.Instance.MusicOn);
        }
    }

    public bool Sound
    {
        get
        {
            soundOn.SetActive(AudioManager.Instance.SoundOn);
            return AudioManager.Instance.SoundOn;
        }

        set
        {
            AudioManager.Instance.SoundOn = value;
            soundOn.SetActive(AudioManager.Instance.SoundOn);
        }
    }

    void Start()
    {
        // Self-assignment syncs the indicators with the stored flags at start.
        Music = Music;
        Sound = Sound;
    }

    public void ToggleMusic()
    {
        Music = !Music;
    }

    public void ToggleSound()
    {
        Sound = !Sound;
    }
}
