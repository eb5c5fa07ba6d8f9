// Stand-in for Unity's runtime statics: Time, Debug, Input, KeyCode, Application, Screen, Cursor, QualitySettings, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static int frameCount { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine(message);
    public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
    /// <summary>
    /// Both draw nothing, unlike Unity, which shows them in the Scene view.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
}

public enum KeyCode
{
    Escape = 27,
    Space = 32,
    Alpha1 = 49, Alpha2, Alpha3, Alpha4,
    E = 101,
    R = 114,
    LeftShift = 304,
    Mouse0 = 323,
    Mouse1 = 324
}

public static class Input
{
    static readonly HashSet<KeyCode> _held = new();
    static HashSet<KeyCode> _now = new(), _before = new();
    internal static readonly Dictionary<string, float> _axes = new();

    public static Vector3 mousePosition { get; internal set; }

    public static bool GetKey(KeyCode key) => _now.Contains(key);
    public static bool GetKeyDown(KeyCode key) => _now.Contains(key) && !_before.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    /// <summary>
    /// An axis the host has not set gives 0 here, where Unity throws for an axis not defined in the
    /// input settings.
    /// </summary>
    public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out var v) ? v : 0f;

    internal static void Set(KeyCode key, bool held) => _ = held ? _held.Add(key) : _held.Remove(key);

    internal static void NextFrame()
    {
        _before = _now;
        _now = new HashSet<KeyCode>(_held);
    }

    internal static void Reset()
    {
        _held.Clear();
        _now.Clear();
        _before.Clear();
        _axes.Clear();
        mousePosition = Vector3.zero;
    }
}

public enum NetworkReachability
{
    NotReachable,
    ReachableViaLocalAreaNetwork = 2
}

public static class Application
{
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    public static int targetFrameRate { get; set; } = -1;
    public static bool quitRequested { get; internal set; }

    public static void Quit()
    {
        Debug.Log("Application.Quit");
        quitRequested = true;
    }
}

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public enum CursorLockMode
{
    None,
    Locked
}

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;
}

public static class QualitySettings
{
    public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
    public static int level { get; private set; } = 3;

    public static void SetQualityLevel(int index) => level = index;
}

public static class Resources
{
    public static T Load<T>(string path) where T : Object => EngineHost._resources.TryGetValue(path, out var o) ? o as T : null;
}
