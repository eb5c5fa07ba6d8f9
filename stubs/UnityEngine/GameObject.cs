// Stand-in for Unity's GameObject: components, active state, name, tag, layer, messages by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();
    internal bool _activeSelf = true, _prefab, _kept, _dying;
    Transform _transform;

    // As in Unity, a RectTransform among the components takes the place of the plain Transform.
    public GameObject(string name, params Type[] components)
    {
        _name = name;
        EngineHost._objects.Add(this);
        _transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
        components.Where(t => !typeof(Transform).IsAssignableFrom(t)).ToList().ForEach(t => AddComponent(t));
    }

    public GameObject gameObject => this;
    public Transform transform => _transform;
    /// <summary>
    /// Any layer number is kept here; Unity rejects values outside 0 to 31.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here; Unity throws for a tag that is not defined.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && !_dying && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);
    internal bool IsLive => !_transform.root.gameObject._prefab;

    public bool CompareTag(string tag) => this.tag == tag;

    public void SetActive(bool value)
    {
        if (_activeSelf != value)
        {
            _activeSelf = value;
            EngineHost.Refresh(this);
        }
    }

    #region components
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        // Only the first type named by each RequireComponent is added here; Unity also adds its
        // second and third types.
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null)
            {
                AddComponent(r.m_Type0);
            }
        }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            // As in Unity, adding a RectTransform replaces the plain Transform.
            var old = _transform;
            _transform = (Transform)Attach(type);
            Components.Remove(_transform);
            Components[0] = _transform;
            _transform.Take(old);
            return _transform;
        }
        var c = Attach(type);
        EngineHost.Activate(c);
        return c;
    }

    internal Component Attach(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c._gameObject = this;
        Components.Add(c);
        if (c is MonoBehaviour mb)
        {
            EngineHost._scripts.Add(mb);
        }
        return c;
    }

    public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

    public void GetComponents<T>(List<T> results)
    {
        results.Clear();
        results.AddRange(Components.OfType<T>());
    }

    internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
    {
        if (includeInactive || activeInHierarchy)
        {
            yield return this;
            foreach (var child in _transform._children.ToList())
            {
                foreach (var go in child.gameObject.Hierarchy(includeInactive))
                {
                    yield return go;
                }
            }
        }
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Hierarchy(includeInactive).SelectMany(g => g.Components.OfType<T>()).ToArray();

    internal Component GetComponentInParent(Type type)
    {
        for (var t = _transform; t != null; t = t.parent)
        {
            var c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(type) : null;
            if (c != null)
            {
                return c;
            }
        }
        return null;
    }
    #endregion

    public void SendMessage(string methodName, object value = null)
    {
        foreach (var c in Components.OfType<MonoBehaviour>().ToList())
        {
            EngineHost.Send(c, methodName, value);
        }
    }

    /// <summary>
    /// Only whole names match here; Unity's Find also takes a slash-separated path through parents.
    /// </summary>
    public static GameObject Find(string name) => EngineHost.Find(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g._name == name);
}
