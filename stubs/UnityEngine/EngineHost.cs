// Host-facing loop, not Unity API: frames, scenes, prefabs, input, and the engine's message, coroutine, invoke and destroy machinery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class EngineHost
{
    internal class Invocation
    {
        public MonoBehaviour Owner;
        public string Method;
        public float At, Repeat;
    }

    internal static readonly List<GameObject> _objects = new();
    internal static readonly List<MonoBehaviour> _scripts = new();
    internal static readonly List<Coroutine> _coroutines = new();
    internal static readonly List<Invocation> _invokes = new();
    internal static readonly Dictionary<string, Object> _resources = new();
    internal static readonly SortedDictionary<int, (string path, Action build)> _scenes = new();
    internal static Scene _activeScene = new Scene(-1, null);
    internal static int? _pendingScene;
    static readonly List<(Object obj, float at)> _destroyQueue = new();
    static readonly List<Component> _deferred = new();
    static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
    static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    static int _building;
    static bool _endPass;
    static float _fixedTime;

    #region host API
    public static IEnumerable<GameObject> Roots => _objects.Where(g => g.transform.parent is null && !g._prefab).ToList();

    public static void RegisterScene(int buildIndex, string path, Action build) => _scenes[buildIndex] = (path, build);

    // An asset that Resources.Load finds under its path.
    public static void RegisterResource(string path, Object obj) => _resources[path] = obj;

    public static GameObject CreatePrefab(string name) => new GameObject(name) { _prefab = true };

    public static void SetKey(KeyCode key, bool held) => Input.Set(key, held);
    public static void SetAxis(string name, float value) => Input._axes[name] = value;
    public static Vector3 MousePosition { set => Input.mousePosition = value; }

    public static void Build(Action build)
    {
        _building++;
        try
        {
            build();
        }
        finally
        {
            if (--_building == 0)
            {
                while (_deferred.Count > 0)
                {
                    var c = _deferred[0];
                    _deferred.RemoveAt(0);
                    c._pending = false;
                    Refresh(c);
                }
            }
        }
    }

    public static void Tick(float deltaTime)
    {
        Input.NextFrame();
        Time.frameCount++;
        Time.time += deltaTime;
        RunStarts();
        for (_fixedTime += deltaTime; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime)
        {
            Time.deltaTime = Time.fixedDeltaTime;
            ForRunning("FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
        }
        Time.deltaTime = deltaTime;
        RunStarts();
        ForRunning("Update");
        _coroutines.ToList().ForEach(c => Resume(c, false));
        foreach (var i in _invokes.ToList().Where(i => Time.time >= i.At && _invokes.Contains(i)))
        {
            if (i.Repeat > 0f)
            {
                i.At += i.Repeat;
            }
            else
            {
                _invokes.Remove(i);
            }
            Send(i.Owner, i.Method);
        }
        ForRunning("LateUpdate");
        _endPass = true;
        _coroutines.ToList().ForEach(c => Resume(c, true));
        _endPass = false;
        _coroutines.RemoveAll(c => c._done);
        foreach (var d in _destroyQueue.ToList().Where(d => Time.time >= d.at))
        {
            _destroyQueue.Remove(d);
            DestroyNow(d.obj);
        }
        if (_pendingScene is int index)
        {
            _pendingScene = null;
            LoadNow(index);
        }
    }

    public static void Reset()
    {
        _objects.Where(g => g.transform.parent is null).ToList().ForEach(DestroyNow);
        // Objects made by OnDestroy handlers go too, without messages.
        foreach (var g in _objects)
        {
            g._destroyed = true;
            g.Components.ForEach(c => c._destroyed = true);
        }
        _objects.Clear();
        _scripts.Clear();
        _resources.Values.ToList().ForEach(o => o._destroyed = true);
        _resources.Clear();
        _scenes.Clear();
        _pendingScene = null;
        _activeScene = new Scene(-1, null);
        _coroutines.Clear();
        _invokes.Clear();
        _destroyQueue.Clear();
        _deferred.Clear();
        SceneManager.ClearHandlers();
        Physics.Reset();
        Input.Reset();
        Time.time = Time.deltaTime = _fixedTime = 0f;
        Time.frameCount = 0;
        Application.quitRequested = false;
        PlayerPrefs.Load();
    }
    #endregion

    #region messages
    static MethodInfo Method(Type type, string name)
    {
        if (!_methods.TryGetValue((type, name), out var m))
        {
            for (var t = type; m == null && t != null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            _methods[(type, name)] = m;
        }
        return m;
    }

    internal static bool Send(Object target, string name, object arg = null)
    {
        var m = Method(target.GetType(), name);
        if (m == null)
        {
            return false;
        }
        try
        {
            m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
        }
        catch (Exception e)
        {
            Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
        }
        return true;
    }

    static void ForRunning(string message)
    {
        foreach (var s in _scripts.ToList())
        {
            if (s._on && s._started && !s._destroyed)
            {
                Send(s, message);
            }
        }
    }

    static void RunStarts()
    {
        foreach (var s in _scripts.ToList())
        {
            if (s._on && !s._started && !s._destroyed)
            {
                s._started = true;
                Send(s, "Start");
            }
        }
    }
    #endregion

    #region lifecycle
    internal static void Activate(Component c)
    {
        if (_building > 0)
        {
            c._pending = true;
            _deferred.Add(c);
        }
        else
        {
            Refresh(c);
        }
    }

    internal static void Refresh(GameObject go)
    {
        go.Components.ToList().ForEach(Refresh);
        go.transform._children.ToList().ForEach(t => Refresh(t.gameObject));
    }

    // Runs Awake, OnEnable and OnDisable as the component's object and enabled state now call for.
    internal static void Refresh(Component c)
    {
        if (c._pending || c._destroyed || !(c is MonoBehaviour mb))
        {
            return;
        }
        var go = c.gameObject;
        bool Active() => go.activeInHierarchy && go.IsLive;
        if (Active() && !c._awoken)
        {
            c._awoken = true;
            Send(c, "Awake");
        }
        if (!Active())
        {
            mb.StopAllCoroutines();
        }
        var on = Active() && mb.enabled && !c._destroyed;
        if (on != c._on)
        {
            c._on = on;
            Send(c, on ? "OnEnable" : "OnDisable");
        }
    }

    internal static void QueueDestroy(Object obj, float t)
    {
        if (obj)
        {
            _destroyQueue.Add((obj, Time.time + t));
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if (!obj)
        {
            return;
        }
        if (obj is GameObject go)
        {
            var all = go.Hierarchy(true).ToList();
            all.ForEach(g => g._dying = true);
            Refresh(go);
            foreach (var g in all)
            {
                g.Components.ToList().ForEach(Remove);
                g._destroyed = true;
                _objects.Remove(g);
            }
            go.transform._parent?._children.Remove(go.transform);
        }
        else if (obj is Transform)
        {
            Debug.LogError("Destroying the transform component is not permitted.");
        }
        else if (obj is Component c)
        {
            c.gameObject.Components.Remove(c);
            if (c is MonoBehaviour && c._on)
            {
                c._on = false;
                Send(c, "OnDisable");
            }
            Remove(c);
        }
        else
        {
            obj._destroyed = true;
        }
    }

    static void Remove(Component c)
    {
        if (c is MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            _invokes.RemoveAll(i => i.Owner == (object)mb);
            _scripts.Remove(mb);
            if (c._awoken)
            {
                Send(c, "OnDestroy");
            }
        }
        c._destroyed = true;
    }
    #endregion

    #region coroutines
    internal static void Advance(Coroutine c)
    {
        while (!c._done)
        {
            if (c._stack.Count == 0)
            {
                c._done = true;
                return;
            }
            var e = c._stack.Peek();
            try
            {
                if (!e.MoveNext())
                {
                    c._stack.Pop();
                    continue;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                c._done = true;
                return;
            }
            if (e.Current is IEnumerator nested)
            {
                c._stack.Push(nested);
                continue;
            }
            c._wait = e.Current;
            c._frame = Time.frameCount;
            c._late = _endPass;
            if (c._wait is WaitForSeconds w)
            {
                c._until = Time.time + w._seconds;
            }
            return;
        }
    }

    static void Resume(Coroutine c, bool endOfFrame)
    {
        if (c._done || !c._owner || !c._owner.gameObject.activeInHierarchy)
        {
            c._done = true;
            return;
        }
        var later = Time.frameCount > c._frame;
        var ready = c._wait switch
        {
            WaitForEndOfFrame _ => endOfFrame && (later || !c._late),
            _ when endOfFrame => false,
            WaitForSeconds _ => later && Time.time >= c._until,
            AsyncOperation op => op.isDone,
            Coroutine k => k._done,
            _ => later
        };
        if (ready)
        {
            Advance(c);
        }
    }
    #endregion

    #region instantiate
    internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
    {
        var source = original as GameObject ?? (original as Component)?.gameObject;
        if (source is null)
        {
            return (T)original.CloneAsset();
        }
        var map = new Dictionary<Object, Object>();
        var made = new List<Component>();
        var root = Copy(source, map, made);
        root._name = source._name + "(Clone)";
        foreach (var pair in map.Where(p => p.Key is Component).ToList())
        {
            CopyFields(pair.Key, pair.Value, typeof(Component), map);
        }
        if (parent != null)
        {
            root.transform.SetParent(parent, false);
        }
        if (position is Vector3 p)
        {
            root.transform.SetPositionAndRotation(p, rotation.Value);
        }
        made.ForEach(c => c._pending = false);
        made.ForEach(Activate);
        return (T)(original is GameObject ? root : map[original]);
    }

    static GameObject Copy(GameObject source, Dictionary<Object, Object> map, List<Component> made)
    {
        var go = new GameObject(source._name, source.transform.GetType()) { _activeSelf = source._activeSelf, layer = source.layer, tag = source.tag };
        map[source] = go;
        map[source.transform] = go.transform;
        foreach (var c in source.Components.Skip(1))
        {
            var copy = go.Attach(c.GetType());
            copy._pending = true;
            made.Add(copy);
            map[c] = copy;
        }
        foreach (var child in source.transform._children)
        {
            var cc = Copy(child.gameObject, map, made);
            cc.transform._parent = go.transform;
            go.transform._children.Add(cc.transform);
        }
        return go;
    }

    /// <summary>
    /// Every instance field without [NonSerialized] is copied, including private ones with no
    /// [SerializeField] and property backing fields. Unity's Instantiate copies only serialized
    /// fields and leaves the rest at their initial values.
    /// </summary>
    static void CopyFields(object from, object to, Type stop, Dictionary<Object, Object> map)
    {
        for (var t = from.GetType(); t != stop; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }
    }

    // Arrays, lists and the game's [Serializable] classes become new copies; references into the copied hierarchy point at the copy.
    static object Remap(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case Object o:
                return map.TryGetValue(o, out var m) ? m : o;
            case IList l when l is Array || l.GetType().IsGenericType:
                var n = l is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(l.GetType(), l);
                for (var i = 0; i < n.Count; i++)
                {
                    n[i] = Remap(n[i], map);
                }
                return n;
            case Events.UnityEventBase ev:
                return ev.Copy(map);
            case object s when !(s is Delegate) && s.GetType().IsClass && s.GetType().IsDefined(typeof(SerializableAttribute), false) && s.GetType().Assembly != typeof(object).Assembly:
                var copy = _memberwiseClone.Invoke(s, null);
                CopyFields(s, copy, typeof(object), map);
                return copy;
            // Values not handled above are shared between the original and the clone, so a
            // Dictionary or HashSet field ends up as one instance used by both. In Unity, which
            // does not serialize these types, the clone keeps its own freshly initialized value.
            default:
                return value;
        }
    }
    #endregion

    #region queries and scenes
    internal static IEnumerable<Object> Find(Type type)
    {
        foreach (var go in _objects.ToList())
        {
            if (go._destroyed || !go.activeInHierarchy || !go.IsLive)
            {
                continue;
            }
            if (type.IsInstanceOfType(go))
            {
                yield return go;
            }
            foreach (var c in go.Components.Where(type.IsInstanceOfType).ToList())
            {
                yield return c;
            }
        }
    }

    static void LoadNow(int index)
    {
        foreach (var go in Roots.Where(g => !g._kept))
        {
            DestroyNow(go);
        }
        var (path, build) = _scenes[index];
        _activeScene = new Scene(index, path);
        Build(build);
        SceneManager.RaiseLoaded(_activeScene);
    }
    #endregion
}
