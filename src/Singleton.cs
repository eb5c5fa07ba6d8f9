/*
 * Gives each MonoBehaviour subclass T one persistent instance. Awake registers the first instance
 * in a per-T list and keeps it across scene loads, while later instances destroy their own
 * component. Instance creates a GameObject carrying T when none is registered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class Singleton<T> : MonoBehaviour where T: MonoBehaviour
{
    protected Singleton() {}

    private static PersistentInstance<T> _instanceHolder = new PersistentInstance<T>();

    protected void Awake()
    {
        if (_instanceHolder.value != null)
            Destroy(this);
        else
        {
            _instanceHolder.SetInstance(this as T);
            DontDestroyOnLoad(this);
        }
    }

    public static T Instance
    {
        get
        {
            if (_instanceHolder.value == null)
            {
                // AddComponent runs Awake at once, which registers the new component, so later
                // calls return it.
                return new GameObject(typeof(T).ToString()).AddComponent<T>();
            }

            return _instanceHolder.value;
        }
    }
}

public class PersistentInstance<T> where T : MonoBehaviour
{
    public PersistentInstance() {}

    private static List<MonoBehaviour> _instances = new List<MonoBehaviour>();

    public void SetInstance(T instance)
    {
        if (_instances.Contains(instance))
        {
            UnityEngine.Object.Destroy(instance.gameObject);
        }
        else
        {
            _instances.Add(instance);
        }
    }

    public T value
    {
        get
        {
            // Matches the exact runtime type only.
            return (T)_instances.Find(x => typeof(T) == x.GetType());
        }
    }
}
