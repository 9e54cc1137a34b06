/*
 * Plays an intro cinematic from the streaming assets videos folder through components added to the
 * main camera, then moves on. Start logs a funnel metric and starts playback. The clip ending, a
 * click after a short delay, or a setup exception all lead to GoToMenu. The watched flag in the
 * player's options decides whether skipping is allowed and whether GoToMenu loads the menus scene
 * or the first level.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Video;

public class IntroStory : MonoBehaviour
{
   public AudioClip musicToPlayAfter;
   private VideoPlayer videoPlayer;
   private bool forceAdvanceNow;

   private bool hasEnded;
   private bool canSkip;
   
   /// <summary>
   /// Seconds of unscaled time that must pass before a click can skip, counted down in Update.
   /// </summary>
   private float initalDelay = 1f;

   private string StreamingAssetsBundlesRootPath
   {
       get
       {
           string path = Application.streamingAssetsPath;
           path = path + "/" + "videos" + "/";
           return path;
       }
   }

   void Start()
   {
       
       bool failedToPlayVideo = false;

       try
       {
           // If this or any later setup step throws, canSkip keeps whatever it held and the catch
           // path still advances the game.
           canSkip = PlayerInventory.Instance.FindItemDataByType<GameOptions>().IntroStoryWatched;
           
           JObject jsonData = new JObject();
           JsonWriter writer = new JTokenWriter(jsonData);
           writer.WritePropertyName("step");
           writer.WriteValue("intro_story");
           writer.WritePropertyName("skippable");
           writer.WriteValue(canSkip);
           GameMetrics.Instance.LogEvent("funnel_to_gameplay", jsonData);
           
           GameObject cameraGameObject = Camera.main.gameObject;
           
           videoPlayer = cameraGameObject.AddComponent<VideoPlayer>();
           AudioSource aS = cameraGameObject.AddComponent<AudioSource>();
           aS.playOnAwake = false;
           // The video's sound is routed to this source, so turning music off mutes both the
           // source and the video's own track.
           aS.mute = !AudioManager.Instance.MusicOn;
           aS.ignoreListenerVolume = true;
           
           videoPlayer.EnableAudioTrack(0, AudioManager.Instance.MusicOn);
           videoPlayer.SetDirectAudioMute(0, !AudioManager.Instance.MusicOn);
           
           videoPlayer.SetTargetAudioSource(0, aS);
           
           videoPlayer.playOnAwake = false;
           videoPlayer.isLooping = false;
           videoPlayer.loopPointReached += EndReached;
           
           videoPlayer.url = StreamingAssetsBundlesRootPath + "WS_Cinematic_720_30fps.mp4";
           
           videoPlayer.Prepare();
           AudioManager.Instance.PlayMusic(null, 0.25f);
           videoPlayer.Play();
       }
       catch (Exception e)
       {
           Debug.Log("MOVIE PLAYING PROBLEM!!!! " + e.ToString() + "\n" + e.StackTrace);
           failedToPlayVideo = true;
           // A failure skips the video entirely. Update then calls GoToMenu once no scene load is
           // in progress.
           forceAdvanceNow = true;
       }
   }

   private void EndReached(VideoPlayer vp) {
       GoToMenu();
        
   }

   private void Update()
   {
       if (forceAdvanceNow && SceneLoader.Instance.IsLoadingScenesCurrently == false)
       {
           forceAdvanceNow = false;
           GoToMenu();
       }

       // Checking hasEnded stops a finished or already skipped intro from starting a second load.
       if (!hasEnded && canSkip)
       {
           if (initalDelay > 0)
           {
               initalDelay -= Time.unscaledDeltaTime;
           }
           else
           {
               if(Input.GetMouseButtonDown(0))
               {
                   videoPlayer.Pause();
                   GoToMenu();
               }
           }
       }
   }

   void GoToMenu()
   {
       // The flag is set before branching, so a later visit to this scene that reads the same
       // options allows skipping.
       PlayerInventory.Instance.FindItemDataByType<GameOptions>().IntroStoryWatched = true;
       
       hasEnded = true;
       
       AudioManager.Instance.PlayMusic(musicToPlayAfter, 0.25f);
       
       // canSkip still holds the value read in Start. A first viewing continues straight into the
       // first level, while a repeat viewing goes to the menus.
       if(canSkip)
       {
           JObject jsonData = new JObject();
           JsonWriter writer = new JTokenWriter(jsonData);
           writer.WritePropertyName("step");
           writer.WriteValue("load_menu");
           GameMetrics.Instance.LogEvent("funnel_to_gameplay", jsonData);
           
           SceneLoader.Instance.LoadScenes(new UniqueIDRef[] { SceneLoader.Instance.menusScene });
       }
       else
       {
           JObject jsonData = new JObject();
           JsonWriter writer = new JTokenWriter(jsonData);
           writer.WritePropertyName("step");
           writer.WriteValue("load_first_level");
           GameMetrics.Instance.LogEvent("funnel_to_gameplay", jsonData);
           
           // Loads, synchronously, the first ChapterList ID, its first chapter and that chapter's
           // first level. Chapter.CurrentChapter is set before LoadLevel is called.
           ChapterList chapterList = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
           Chapter firstChapter = DataManager.Instance.LoadObjectSYNC<Chapter>(chapterList.chapterRefs[0]);
           Chapter.CurrentChapter = firstChapter;
           SceneLoader.Instance.LoadLevel(DataManager.Instance.LoadObjectSYNC<LevelDataObject>(firstChapter.levelRefs[0]));
       }
   }
}
