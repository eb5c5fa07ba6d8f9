// Stand-in for Unity's Object, Component, Behaviour, MonoBehaviour and the coroutine yield types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    static int _nextId;
    int _id = ++_nextId;
    internal string _name;
    internal bool _destroyed;

    Object Named => this is Component c ? c.gameObject : this;
    public string name { get => Named._name; set => Named._name = value; }

    internal Object CloneAsset()
    {
        var o = (Object)MemberwiseClone();
        o._id = ++_nextId;
        return o;
    }

    #region null semantics
    static bool IsNull(Object o) => o is null || o._destroyed;

    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    /// <summary>
    /// Equals compares references alone, so a destroyed object is not equal to null here; Unity's
    /// Equals follows the same null rules as ==.
    /// </summary>
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => _id;
    public override string ToString() => name + " (" + GetType().FullName + ")";
    #endregion

    #region statics
    public static void Destroy(Object obj, float t = 0f) => EngineHost.QueueDestroy(obj, t);
    public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

    public static void DontDestroyOnLoad(Object obj)
    {
        var go = obj as GameObject ?? (obj as Component)?.gameObject;
        if (go)
        {
            go.transform.root.gameObject._kept = true;
        }
    }

    public static T Instantiate<T>(T original) where T : Object => EngineHost.Clone(original, null, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineHost.Clone(original, parent, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => EngineHost.Clone(original, null, position, rotation);

    public static T FindObjectOfType<T>() where T : Object => EngineHost.Find(typeof(T)).OfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.Find(typeof(T)).OfType<T>().ToArray();
    #endregion
}

public class Component : Object
{
    internal GameObject _gameObject;
    internal bool _awoken, _on, _started, _pending;

    public GameObject gameObject => _gameObject;
    public Transform transform => _gameObject.transform;
    public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }

    public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
    public T GetComponent<T>() => _gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
    public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
    public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
    public Component GetComponentInParent(Type type) => _gameObject.GetComponentInParent(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName, object value = null) => _gameObject.SendMessage(methodName, value);
}

public class Behaviour : Component
{
    bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled != value)
            {
                _enabled = value;
                EngineHost.Refresh(this);
            }
        }
    }
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { _owner = this };
        c._stack.Push(routine);
        EngineHost._coroutines.Add(c);
        EngineHost.Advance(c);
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            routine._done = true;
        }
    }

    public void StopAllCoroutines() => EngineHost._coroutines.Where(c => c._owner == (object)this).ToList().ForEach(c => c._done = true);

    public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        EngineHost._invokes.Add(new EngineHost.Invocation { Owner = this, Method = methodName, At = Time.time + time, Repeat = repeatRate });
    }

    public void CancelInvoke(string methodName) => EngineHost._invokes.RemoveAll(i => i.Owner == (object)this && i.Method == methodName);
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal readonly Stack<IEnumerator> _stack = new();
    internal MonoBehaviour _owner;
    internal bool _done, _late;
    internal object _wait;
    internal int _frame;
    internal float _until;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float _seconds;

    public WaitForSeconds(float seconds) { _seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public class AsyncOperation : YieldInstruction
{
    internal volatile bool _done;

    public bool isDone => _done;
}
