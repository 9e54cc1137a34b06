/*
 * Runs the title screen that Bootup instantiates. Start shows the spinner and starts the music
 * once AudioManager exists. ShowLogos plays the Title clip by setting its normalized time each
 * frame, and Ready swaps the spinner for the play label once booting ends. GoToMenu leaves the
 * bootup scene for the intro story scene, and PrivacyPolicy opens a localized link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    // The game objects for the loading spinner & play label.
    public GameObject loading, playLabel;

	[LocalizedTerm]
	public string privacyPolicyURL;

    // Music that gets played when the title screen displays
    public AudioClip music;

    // Scene we load into once the login recovery process is finished.
    [UniqueIDRefFilter(typeof(Scene))]
    public UniqueIDRef IntroStoryScene;

    bool showLogos;
    float animationFrames;
    float animationSpeed;

    IEnumerator Start()
    {
        // Show the loading icon
        loading.SetActive(true);
        playLabel.SetActive(false);

        while (AudioManager.Instance == null)
        {
            yield return null;
        }

        // Music should be playing
        AudioManager.Instance.PlayMusic(this.music);

        AuthClientManager.visible = true;
    }

    public void Ready()
    {
        // Hide the loading icon
        loading.SetActive(false);
        playLabel.SetActive(true);
        {
            JObject eventData = new JObject();
            JTokenWriter writer = new JTokenWriter(eventData);
            writer.WritePropertyName("step");
            writer.WriteValue("titlescreen");
            GameMetrics.Instance.LogEvent("funnel_to_gameplay", eventData);
        }
    }

    public void ShowLogos()
    {
        showLogos = true;
        animationFrames = 0;
        Animator animation = GetComponent<Animator>();
        foreach (AnimationClip clip in animation.runtimeAnimatorController.animationClips)
        {
            if (clip.name == "Title")
            {
                // Advances normalized time by one sixtieth of a second of clip per Update, so a 2
                // second clip spreads over 120 frames regardless of real time.
                animationSpeed = 1f / 60f / clip.length;
            }
        }
    }

    void Update()
    {
        if (showLogos)
        {
            // Time is clamped to 1 on the last step, so the final pose is shown before showLogos
            // turns off.
            float time = animationFrames * animationSpeed;
            if (time > 1)
            {
                time = 1;
                showLogos = false;
            }

            // Play with an explicit normalized time sets the pose by hand; Bootup sets the
            // Animator speed to 0 so it does not also advance on its own.
            this.GetComponent<Animator>().Play("Title", -1, time);
            animationFrames++;
        }
    }

    public void GoToMenu()
    {
        AuthClientManager.visible = false;

        // Log before kicking off bootup scene unload occurs
        {
            JObject eventData = new JObject();
            JTokenWriter writer = new JTokenWriter(eventData);
            writer.WritePropertyName("step");
            writer.WriteValue("load_intro");
            GameMetrics.Instance.LogEvent("funnel_to_gameplay", eventData);
        }

        SceneManager.UnloadSceneAsync("bootup");

        SceneLoader.Instance.LoadScenes(new UniqueIDRef[] { this.IntroStoryScene });
    }

    public void PrivacyPolicy()
    {
        // The field holds a localization term, so the link opened follows the current language.
        Application.OpenURL(LocalizationManager.GetTermTranslation(this.privacyPolicyURL));
    }
}
