using System;
using UnityEngine;

/// <summary>
/// For use with using. Dispose restores the earlier activeSelf instead of forcing it to true.
/// </summary>
public class GameObjectDeactivateSection : IDisposable
{
    private GameObject go;
    private bool oldState;

    public GameObjectDeactivateSection(GameObject aGo)
    {
        go = aGo;
        oldState = go.activeSelf;
        go.SetActive(false);
    }

    public void Dispose()
    {
        go.SetActive(oldState);
    }
}

public static class GameObjectExtension
{
    public static IDisposable Deactivate(this GameObject obj)
    {
        return new GameObjectDeactivateSection(obj);
    }
}
