using System;
using System.Collections.Generic;
using System.Linq;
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

    public static void AddHighlight(this GameObject obj, Color? color = null)
    {
        obj.GetOrAddComponent<Highlight>().m_color = color ?? Highlight.DefaultColor;
    }

    public static void RemoveHighlight(this GameObject obj)
    {
        Highlight highlight = obj.GetComponent<Highlight>();
        if (highlight != null)
            UnityEngine.Object.Destroy(highlight);
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        T component = obj.GetComponent<T>();
        return component != null ? component : obj.AddComponent<T>();
    }

    /// <summary>
    /// Destroys the listed components that require this one (through [RequireComponent] of its
    /// type or a base, and so on down the chain), then the component itself, and takes them out
    /// of the list. Returns how many of them stood before the component, so a caller walking the
    /// list backwards can keep its index.
    /// </summary>
    public static int RemoveComponentWithDependencies(this GameObject obj, Component component, List<Component> components)
    {
        var removed = new List<Component> { component };
        for (int i = 0; i < removed.Count; i++)
        {
            Type required = removed[i].GetType();
            removed.AddRange(components.Where(c => !removed.Contains(c) && _Requires(c.GetType(), required)));
        }

        int index = components.IndexOf(component);
        int before = removed.Count(c => components.IndexOf(c) < index);
        // Dependents go first, as a component can't be destroyed while another requires it.
        for (int i = removed.Count - 1; i >= 0; i--)
        {
            components.Remove(removed[i]);
            UnityEngine.Object.DestroyImmediate(removed[i]);
        }
        return before;
    }

    private static bool _Requires(Type type, Type required)
    {
        return type.GetCustomAttributes(typeof(RequireComponent), true)
            .Any(a => ((RequireComponent)a).m_Type0.IsAssignableFrom(required));
    }
}
