/*
 * Wraps a metrics library as a lazily created singleton component and builds level descriptions
 * for event payloads. The Instance getter finds or creates the component, and only when it creates
 * one does it run init. init picks a game id (from Android application meta-data when running on
 * Android), registers device details, starts the metrics client with an HTTP endpoint, and applies
 * a JSON config loaded from Resources. LogEvent forwards events and reports any failure as false.
 * The level helpers turn zero-based chapter and level indices into one-based numbers, for either
 * the current level or the furthest unlocked one, and can write them as a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using RentaLia.BI;
using RentaLia.BI.Endpoints;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class GameMetrics : MonoBehaviour
{
   /// <summary>
   /// Cached by the Instance getter; stays null until that getter first runs.
   /// </summary>
   private static GameMetrics instance;


   /// <summary>
   /// Plain holder for one-based chapter and level numbers plus the level's UniqueID string.
   /// </summary>
   public class MetricsLevelData
   {
      public string chapterName;
      public int chapter;
      public int level;
      public string uniqueId;

      /// <summary>
      /// Short readable id; chapter 2, level 5 gives "ch2lv5".
      /// </summary>
      public string HR_ID => "ch"+chapter+"lv"+level;
   }
   
   public static GameMetrics Instance
   {
      get
      {
         // Lookup order is the cached field, then any existing GameMetrics in the loaded scenes,
         // then a new object. A component found this way is returned without init being called
         // here.
         if (instance == null)
         {
            instance = FindObjectOfType<GameMetrics>();
            if (instance == null)
            {
               var go = new GameObject();
               go.name = "Metrics";
               // The new object joins the Global scene only when that scene is valid and loaded;
               // otherwise it stays in the scene it was created in.
               var global = SceneManager.GetSceneByName("Global");
               if (global.IsValid() && global.isLoaded)
               {
                  SceneManager.MoveGameObjectToScene(go, global);
               }

               // Outside play mode the object is hidden and not saved, and DontDestroyOnLoad is
               // only called while playing.
               if (!Application.isPlaying) // is tests
               {
                  go.hideFlags = HideFlags.HideAndDontSave;
               }
               instance = go.AddComponent<GameMetrics>();
               if (Application.isPlaying)
               {
                  DontDestroyOnLoad(go);
               }

               // Runs only on a component this getter just created, after the instance field is
               // already set.
               instance.init();
            }
         }

         return instance;
      }
   }

   void init()
   {
      Debug.Log("Init Game Metrics");
      // Default game id, kept on every platform except Android, where the meta-data value replaces
      // it.
      string gameId = "wrecking_crew";

      // These calls need the Android player; elsewhere gameId keeps its default.
      if (Application.platform == RuntimePlatform.Android)
      using (var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      {
         using (var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
         using (var packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
         {
            AndroidJavaClass packageManagerClass = new AndroidJavaClass("android.content.pm.PackageManager");
            var flags = packageManagerClass.GetStatic<int>("GET_META_DATA");
            packageManagerClass.Dispose();
            using (var applicationInfo =
               packageManager.Call<AndroidJavaObject>("getApplicationInfo", "com.example.wreckingcrew", flags))
            using (var sourceBundle = applicationInfo.Get<AndroidJavaObject>("metaData"))
            {
               // Replaces the default with whatever string the application's meta-data bundle
               // returns for this key.
               var key = sourceBundle.Call<String>("getString", "artemis_game");
               Debug.Log($"string from android {key}");
               gameId = key;
            }
         }
      }

      // Device details are registered first; then the client is started with a fixed player id
      // string and an empty JSON object.
      Metrics.SetDeviceInformation(Device.Platform, Device.OSVersion, Device.Model,
         Application.version, Application.identifier, Device.Language, Device.IDs);
      Metrics.Init("playerID", new HTTPMetricsEndpoint(Metrics.ArtemisEndpoint(gameId)), new JObject());

      foreach (var id in Device.IDs)
      {
         Debug.Log($"Device id {id.Key} {id.Value}");
      }

      // The config is optional: without a MetricsConfig text asset, Configure is skipped and only
      // an error is logged.
      var metricsConfig = Resources.Load<TextAsset>("MetricsConfig");
      var metricsConfigStr = metricsConfig != null ? metricsConfig.text : null;

      if (metricsConfigStr != null)
      {
         // Malformed JSON makes JObject.Parse throw, and the exception propagates out of init and
         // the Instance getter.
         var json = JObject.Parse(metricsConfigStr);


         Metrics.Configure(json);
      }
      else
      {
         Debug.LogError("Error Loading Metrics Config File");
      }
   }
   /// <summary>
   /// Both overloads log the event and return the library's result, but turn any exception into
   /// false, so callers get false instead of a throw.
   /// </summary>
   public bool LogEvent(string eventName, JObject data)
   {
      Debug.Log("Send Metrics: " + eventName + " " + data);
      try
      {
         return Metrics.LogEvent(eventName, data);
      }
      catch (Exception e)
      {
         return false;
      }
   }
   
   /// <summary>
   /// data is converted with JObject.FromObject inside the try, so a value that can't become a JSON
   /// object also yields false.
   /// </summary>
   public bool LogEvent(string eventName, object data, MetricsPriority priority = MetricsPriority.Normal)
   {
      Debug.Log("Send Metrics: " + eventName + " " + data);
      try
      {
         return Metrics.LogEvent(eventName, JObject.FromObject(data), priority);
      }
      catch (Exception e)
      {
         return false;
      }
   }

   /// <summary>
   /// Writes one JSON object with the keys chapter, chapter_name, level and id; the writer must be
   /// at a point where a value is allowed.
   /// </summary>
   public void getCurrentLevel(JTokenWriter writer, LevelData levelData)
   {
      var levelDataCurrentLevel = getCurrentLevelData(levelData);
      writer.WriteStartObject();
      writer.WritePropertyName("chapter");
      writer.WriteValue(levelDataCurrentLevel.chapter);
      writer.WritePropertyName("chapter_name");
      writer.WriteValue(levelDataCurrentLevel.chapterName);
      writer.WritePropertyName("level");
      writer.WriteValue(levelDataCurrentLevel.level);
      writer.WritePropertyName("id");
      writer.WriteValue(levelDataCurrentLevel.uniqueId);
      writer.WriteEndObject();
   }

   /// <summary>
   /// The chapter comes from the static current chapter and the level from the given data. Both
   /// indices are zero-based, so chapter index 0 and level index 2 give chapter 1, level 3.
   /// </summary>
   public MetricsLevelData getCurrentLevelData(LevelData levelData)
   {
      MetricsLevelData levelDataCurrentLevel = new MetricsLevelData
      {
         chapter = Chapter.CurrentChapter.GetChapterIndex() + 1,
         chapterName = Chapter.CurrentChapter.gameObject.name,
         level = levelData.levelDataObject.GetLevelIndex() + 1,
         uniqueId = levelData.levelDataObject.GetComponent<UniqueID>().ID
      };

      return levelDataCurrentLevel;
   }
   
   public void getHighestLevelUnlocked(JTokenWriter writer)
   {
      var levelDataHighestLevelUnlocked = getHighestLevelUnlockedData();
      writer.WriteStartObject();
      writer.WritePropertyName("chapter");
      writer.WriteValue(levelDataHighestLevelUnlocked.chapter);
      writer.WritePropertyName("chapter_name");
      writer.WriteValue(levelDataHighestLevelUnlocked.chapterName);
      writer.WritePropertyName("level");
      writer.WriteValue(levelDataHighestLevelUnlocked.level);
      writer.WritePropertyName("id");
      writer.WriteValue(levelDataHighestLevelUnlocked.uniqueId);
      writer.WriteEndObject();
   }

   /// <summary>
   /// Scans every chapter listed by the first ChapterList id, in list order. Within an owned
   /// chapter, the last owned level in its list wins, and a later chapter with any owned level
   /// replaces an earlier one. For example, owning levels 1 to 4 of chapter 1 and level 1 of
   /// chapter 2 gives chapter 2, level 1.
   /// </summary>
   public MetricsLevelData getHighestLevelUnlockedData()
   {
      
      var chapterList = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
      List<Chapter> allChapters = DataManager.Instance.LoadObjectsSYNC<Chapter>(chapterList.chapterRefs);

      // Starts at the first chapter so a chapter is reported even when no level is owned.
      Chapter maxChapter = allChapters[0];
      LevelDataObject maxLevel = null;

      foreach (Chapter chapter in allChapters)
      {
         if (PlayerInventory.Instance.HasItem(chapter.gameObject))
         {
            List<LevelDataObject> allLevels = DataManager.Instance.LoadObjectsSYNC<LevelDataObject>(chapter.levelRefs);
            LevelDataObject highestLevelInChapter = null;
            foreach (LevelDataObject level in allLevels)
            {
               // Unity's implicit bool check skips missing or destroyed level entries.
               if (level && PlayerInventory.Instance.HasItem(level))
               {
                  highestLevelInChapter = level;
               }
            }

            if (highestLevelInChapter != null)
            {
               maxChapter = chapter;
               maxLevel = highestLevelInChapter;
            }
         }
      }
      MetricsLevelData levelDataHighestLevelUnlocked = new MetricsLevelData
      {
         chapter = allChapters.IndexOf(maxChapter) + 1,
         chapterName = maxChapter.gameObject.name
      };
      // With no owned level, level is -1 and id is empty, while chapter stays 1, the first
      // chapter.
      if (maxLevel != null)
      {
         // The level number is the position of the level's UniqueID in the chapter's refs, plus
         // one.
         levelDataHighestLevelUnlocked.level = maxChapter.levelRefs.IndexOf(maxLevel.GetComponent<UniqueID>()) + 1;
         levelDataHighestLevelUnlocked.uniqueId = maxLevel.GetComponent<UniqueID>().ID;
      }
      else
      {
         levelDataHighestLevelUnlocked.level = -1;
         levelDataHighestLevelUnlocked.uniqueId = string.Empty;
      }

      return levelDataHighestLevelUnlocked;
   }

   /// <summary>
   /// Returns the MD5 of the local date-time string followed by chapter_level, as 32 lowercase hex
   /// characters. Because the time is included, the same level hashes differently at different
   /// times, to the resolution of the time's string form.
   /// </summary>
   public string computeLevelHash(LevelData levelData)
   {
      var levelDataCurrentLevel = getCurrentLevelData(levelData);
      MD5 md5Hash = MD5.Create();
      byte[] levelHash = md5Hash.ComputeHash(
         Encoding.UTF8.GetBytes(DateTime.Now + "" + levelDataCurrentLevel.chapter + "_" +
                                levelDataCurrentLevel.level));
      md5Hash.Dispose();

      var sb = new StringBuilder();
      for (int i = 0; i < levelHash.Length; i++)
      {
         // Convert each byte to a hexadecimal string
         sb.Append(levelHash[i].ToString("x2")); // "x2" formats to lowercase hexadecimal
      }

      return sb.ToString();
   }
}
