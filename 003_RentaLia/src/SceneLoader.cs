using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Swaps the content scenes (menus, intro, levels) under the Global scene that holds this loader.
/// The scenes it loaded are unloaded before the next ones load through DataManager. The load counts
/// as in progress until every named hold is released; then the OnLoadComplete callbacks run once.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance;

    [UniqueIDRefFilter(typeof(Scene))]
    public UniqueIDRef menusScene;

    /// <summary>
    /// Scenes loaded with every level (manager, HUD...), after the level's own scene.
    /// </summary>
    [UniqueIDRefFilter(typeof(Scene))]
    public UniqueIDRef[] levelCommonScenes = new UniqueIDRef[0];

    /// <summary>
    /// Loaded for a level whose levelScene is not set.
    /// </summary>
    public string testLevelScene = "TestLevel";

    private readonly List<string> loadedScenes = new List<string>();
    private readonly HashSet<string> holds = new HashSet<string>();
    private readonly List<Action> onComplete = new List<Action>();
    private Coroutine loadRoutine;
    private bool loading;

    public bool IsLoadingScenesCurrently
    {
        get { return loading || holds.Count > 0; }
    }

    void Awake()
    {
        Instance = this;
    }

    public Coroutine LoadScenes(UniqueIDRef[] scenes)
    {
        return StartLoad(scenes, new List<string>());
    }

    /// <summary>
    /// Loads the level's scene (or the test level) and the common level scenes, after the bundles
    /// of the current chapter and its theme.
    /// </summary>
    public void LoadLevel(LevelDataObject level)
    {
        List<UniqueIDRef> scenes = new List<UniqueIDRef>();
        scenes.Add(level.levelScene ? level.levelScene : new UniqueIDRef { ID = testLevelScene });
        scenes.AddRange(levelCommonScenes);
        List<string> bundles = new List<string>();
        Chapter chapter = Chapter.CurrentChapter;
        if (chapter != null)
        {
            bundles.Add(chapter.levelsAssetBundle);
            if (chapter.chapterTheme != null)
            {
                bundles.Add(chapter.chapterTheme.themeAssetBundle);
            }
        }
        StartLoad(scenes.ToArray(), bundles);
    }

    public void HoldLoad(bool hold, string key)
    {
        if (hold)
        {
            holds.Add(key);
        }
        else
        {
            holds.Remove(key);
            CheckComplete();
        }
    }

    public void OnLoadComplete(Action callback)
    {
        onComplete.Add(callback);
        CheckComplete();
    }

    private Coroutine StartLoad(UniqueIDRef[] scenes, List<string> bundles)
    {
        if (loadRoutine != null)
        {
            StopCoroutine(loadRoutine);
        }
        holds.Clear();
        onComplete.Clear();
        loading = true;
        loadRoutine = StartCoroutine(DoLoad(scenes, bundles));
        return loadRoutine;
    }

    private IEnumerator DoLoad(UniqueIDRef[] scenes, List<string> bundles)
    {
        foreach (string sceneName in loadedScenes)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(sceneName);
            }
        }
        loadedScenes.Clear();

        foreach (string bundleName in bundles)
        {
            if (!string.IsNullOrEmpty(bundleName))
            {
                yield return DataManager.Instance.LoadBundleEx(bundleName);
            }
        }

        // All loads start in the same frame, so every scene is in before any of their Starts run.
        List<Coroutine> sceneLoads = new List<Coroutine>();
        foreach (UniqueIDRef sceneRef in scenes)
        {
            string sceneName = DataManager.Instance.GetSceneName(sceneRef);
            if (sceneName != null)
            {
                loadedScenes.Add(sceneName);
            }
            sceneLoads.Add(StartCoroutine(DataManager.Instance.LoadScene(sceneRef, true)));
        }
        foreach (Coroutine sceneLoad in sceneLoads)
        {
            yield return sceneLoad;
        }
        if (loadedScenes.Count > 0)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedScenes[0]));
        }

        // One frame for the new scenes' Start, where they place their holds.
        yield return null;
        loadRoutine = null;
        loading = false;
        CheckComplete();
    }

    private void CheckComplete()
    {
        if (loading || holds.Count > 0 || onComplete.Count == 0)
        {
            return;
        }
        List<Action> callbacks = new List<Action>(onComplete);
        onComplete.Clear();
        foreach (Action callback in callbacks)
        {
            callback();
        }
    }
}
