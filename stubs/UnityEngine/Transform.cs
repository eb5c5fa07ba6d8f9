// Stand-in for Unity's Transform and RectTransform: hierarchy, sibling order, local and world position, rotation and scale.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Transform : Component
{
    [NonSerialized] internal Transform _parent;
    [NonSerialized] internal List<Transform> _children = new();
    Vector3 _localPosition;
    Quaternion _localRotation = Quaternion.identity;
    Vector3 _localScale = Vector3.one;

    internal void Take(Transform old)
    {
        (_localPosition, _localRotation, _localScale, _parent, _children) = (old._localPosition, old._localRotation, old._localScale, old._parent, old._children);
        if (_parent != null)
        {
            _parent._children[_parent._children.IndexOf(old)] = this;
        }
        _children.ForEach(c => c._parent = this);
        old._destroyed = true;
    }

    #region hierarchy
    public Transform parent { get => _parent; set => SetParent(value); }
    public Transform root => _parent is null ? this : _parent.root;
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        Vector3 pos = position, scale = lossyScale;
        var rot = rotation;
        _parent?._children.Remove(this);
        _parent = p;
        p?._children.Add(this);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            var ps = p is null ? Vector3.one : p.lossyScale;
            _localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }
        EngineHost.Refresh(gameObject);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);

    /// <summary>
    /// This does nothing for a root object, where Unity reorders the scene's root objects. An index
    /// past the end puts the transform last.
    /// </summary>
    public void SetSiblingIndex(int index)
    {
        if (_parent != null)
        {
            _parent._children.Remove(this);
            _parent._children.Insert(Math.Min(index, _parent._children.Count), this);
        }
    }

    public bool IsChildOf(Transform p)
    {
        for (var t = this; t != null; t = t._parent)
        {
            if (t == p)
            {
                return true;
            }
        }
        return false;
    }

    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            t = t?._children.FirstOrDefault(c => c.name == part);
        }
        return t;
    }
    #endregion

    #region space
    public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
    public Vector3 localScale { get => _localScale; set => _localScale = value; }
    public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

    public Vector3 position
    {
        get => _parent is null ? _localPosition : _parent.TransformPoint(_localPosition);
        set => _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p)
    {
        p = _localRotation * Vector3.Scale(_localScale, p) + _localPosition;
        return _parent is null ? p : _parent.TransformPoint(p);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (_parent != null)
        {
            p = _parent.InverseTransformPoint(p);
        }
        p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
        return new Vector3(p.x / _localScale.x, p.y / _localScale.y, p.z / _localScale.z);
    }

    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    public void SetPositionAndRotation(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }

    public void Translate(Vector3 t) => position += TransformDirection(t);
    public void Rotate(Vector3 euler) => _localRotation = _localRotation * Quaternion.Euler(euler);
    #endregion
}

public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    // Anchors together at the parent's pivot: the anchored position is the local one.
    public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// These are plain values here. Setting them moves nothing and leaves sizeDelta as it is, where
    /// Unity derives them from the anchored position and size and writes them back to both.
    /// </summary>
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }

    // Anchors are taken as together, so the rect is the size around the pivot.
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
}

public static class RectTransformUtility
{
    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
        if (cam is null)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
        var ray = cam.ScreenPointToRay(screenPoint);
        var n = rect.forward;
        var d = Vector3.Dot(ray.direction, n);
        var t = d == 0f ? -1f : Vector3.Dot(rect.position - ray.origin, n) / d;
        worldPoint = t >= 0f ? ray.origin + ray.direction * t : Vector3.zero;
        return t >= 0f;
    }
}
