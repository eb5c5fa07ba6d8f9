// Stand-in for Unity's SceneManager: scenes the host registers, loaded at the end of the frame.
using System;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    /// <summary>
    /// Unity also has Additive, so this stub can only replace the scene.
    /// </summary>
    Single
}

public struct Scene
{
    internal Scene(int buildIndex, string path)
    {
        this.buildIndex = buildIndex;
        this.path = path;
    }

    public int buildIndex { get; }
    public string path { get; }
    public string name => path is null ? null : Path.GetFileNameWithoutExtension(path);
}

public static class SceneManager
{
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static int sceneCountInBuildSettings => EngineHost._scenes.Count;

    public static Scene GetActiveScene() => EngineHost._activeScene;

    public static void LoadScene(int sceneBuildIndex)
    {
        if (EngineHost._scenes.ContainsKey(sceneBuildIndex))
        {
            EngineHost._pendingScene = sceneBuildIndex;
        }
        else
        {
            Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
        }
    }

    public static void LoadScene(string sceneName)
    {
        var match = EngineHost._scenes.Where(s => s.Value.path == sceneName || new Scene(s.Key, s.Value.path).name == sceneName).Select(s => (int?)s.Key).FirstOrDefault();
        if (match is int index)
        {
            LoadScene(index);
        }
        else
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
        }
    }

    internal static void RaiseLoaded(Scene scene)
    {
        foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
        {
            try
            {
                handler(scene, LoadSceneMode.Single);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
    internal static void ClearHandlers() => sceneLoaded = null;
}

public static class SceneUtility
{
    public static string GetScenePathByBuildIndex(int buildIndex) => EngineHost._scenes.TryGetValue(buildIndex, out var s) ? s.path : "";
}
