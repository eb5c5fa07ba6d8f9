/*
 * Holds a helper that merges collider bounds into one box, and a list shuffle driven by
 * UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    public static Bounds BoundingBox(params Collider[] colliders)
    {
        if (colliders.Length < 1)
        {
            // With no colliders, the result is a zero-size box at the origin.
            return new Bounds();
        }
        // Starting from the first collider's bounds, not a default box, keeps the origin out of
        // the result.
        Bounds b = colliders[0].bounds;
        for (int i = 1; i < colliders.Length; i++)
        {
            Collider collider = colliders[i];
            b.Encapsulate(collider.bounds);
        }
        return b;
    }
}

public static class Extension
{
    // Fisher-Yates with UnityEngine.Random, so the order follows Unity's random state.
    public static void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
