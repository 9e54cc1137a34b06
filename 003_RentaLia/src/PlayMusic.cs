using UnityEngine;

// Plays music specified in the inspector on Start
public class PlayMusic : MonoBehaviour
{
    public AudioClip musicClip;

    // Start is called before the first frame update
    void Start()
    {
        // Starts the inspector clip through the shared AudioManager when this object starts.
        AudioManager.Instance.PlayMusic(musicClip, 0f);
    }
}
